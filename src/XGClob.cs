/*
 * Wraps a native xugusql LOB handle for character data, with the same create, write, end-marker
 * and release life cycle as the binary wrapper, plus text conversion and LOB-to-LOB helpers. Text
 * goes through Encoding.Default in both directions, so the native side counts bytes while the char
 * overloads take and return chars. Position holds a one-shot offset that both Read and write send
 * to the native cursor and then clear to -1. Append(XGClob), Clone and the CopyTo overloads read
 * the source from offset 0 for Length bytes, so Length must already have been published by
 * EndChunkWrite.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DalviZo
{
    public class XGClob : IDisposable
    {
        public System.IntPtr p_Bindata;
        public String Value;
        /// <summary>
        /// Bytes stored through write and Append since construction or Close; EndChunkWrite copies
        /// this into Length, which the copy helpers use as the size to read.
        /// </summary>
        protected int lob_len;
        protected int prePos;
        public int Length;

        /// <summary>
        /// 创建对象（Lob对象）
        /// </summary>

        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Create_Lob(out System.IntPtr pBindata);
        private static int CreateLob(out System.IntPtr pBindata)
        {
            return XGClob.XGC_Create_Lob(out pBindata);
        }


        /// <summary>
        /// 写入数据
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Put_Lob_data(ref System.IntPtr pBindata, ref byte data, int len);

        private static int PutLobData(ref System.IntPtr pBindata, ref byte data, int len)
        {
            return XGClob.XGC_Put_Lob_data(ref pBindata, ref data, len);
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Get_Lob_data(ref System.IntPtr pBindata, ref byte data, int len);
        private static int GetLobData(ref System.IntPtr pBindata, ref byte data, int len)
        {
            return XGClob.XGC_Get_Lob_data(ref pBindata, ref data, len);
        }


        /// <summary>
        /// 释放lob缓存
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Distroy_Lob(ref System.IntPtr pBindata);
        private static int ReleaseLob(ref System.IntPtr pBindata)
        {
            return XGClob.XGC_Distroy_Lob(ref pBindata);
        }

        /// <summary>
        ///写定位
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_LobWrite_SetPos(ref System.IntPtr pBindata, int Pos);
        private static int Lob_Write_SetPos(ref System.IntPtr pBindata, int Pos)
        {
            return XGClob.XGC_LobWrite_SetPos(ref pBindata, Pos);
        }


        /// <summary>
        /// 读定位
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_LobRead_SetPos(ref System.IntPtr pBindata, int Pos);
        private static int Lob_Read_SetPos(ref System.IntPtr pBindata, int Pos)
        {
            return XGClob.XGC_LobRead_SetPos(ref pBindata, Pos);
        }


        public XGClob()
        {
            lob_len = 0;
            // -1 means no pending offset, so the first read or write continues from the native
            // cursor as it stands.
            prePos = -1;
        }

        public int Position
        {
            get { return (prePos); }
            set
            {
                prePos = value;
            }
        }

        /// <summary>
        /// 用分段长度写(分段开始)
        /// </summary>
        public void BeginChunkWrite()
        {
            CreateLob(out p_Bindata);
        }

        /// <summary>
        /// 用分段长度写(分段结束)
        /// </summary>
        public void EndChunkWrite()
        {
            byte[] zeroByte = { 0x37 };
            PutLobData(ref p_Bindata, ref zeroByte[0], -1);
            Length = lob_len;
        }

        /// <summary>
        /// 写LOB数据
        /// </summary>
        public int write(byte[] b_data, int index, int length)
        {
            // A pending Position is sent to the native write cursor first; a negative reply means
            // the offset was refused, and nothing is written.
            if (prePos >= 0)
            {
                if (Lob_Write_SetPos(ref p_Bindata, prePos) < 0)
                {
                    throw (new System.Exception("[E34201]:System.IndexOutOfRangeException:设定的数据偏移量 " + prePos + "无效"));
                }
                prePos = -1;
            }
            int put_len = PutLobData(ref p_Bindata, ref b_data[index], length);
            // The native call returns the bytes it took, or a negative code when the write failed.
            if (put_len < 0)
            {
                throw (new System.Exception("[E34202]:System.IOException:LOB数据写入失败 " + put_len));
            }
            lob_len += put_len;
            return (put_len);
        }


        /// <summary>
        /// 关闭LOB对象（释放资源）
        /// </summary>
        public void Close()
        {
            ReleaseLob(ref p_Bindata);

            lob_len = 0;
        }

        public void Dispose()
        {
            this.Close();
            // Zeroing the handle after Close is what lets the finalizer skip a second release.
            this.p_Bindata = System.IntPtr.Zero; // Lob为预先分配的内存空间！！
        }

        public void Append(XGClob c_lob)
        {
            int c_len = c_lob.Length;
            byte[] buffer = new byte[c_len];
            // Resetting the source's Position makes the read start at offset 0 even if c_lob was
            // read before; c_lob.Length must be positive, because Read needs at least one byte of
            // room.
            c_lob.Position = 0;
            int re_len = c_lob.Read(buffer, 0, c_len);
            Append(buffer, 0, re_len);

        }

        public void Append(byte[] b_data, int offset, int len)
        {
            // Any non-negative reply counts as success, and lob_len then grows by the requested
            // len.
            if (PutLobData(ref p_Bindata, ref b_data[offset], len) < 0)
            {
                throw (new System.Exception("[E34202]:System.IOException:LOB数据写入失败"));
            }
            lob_len += len;
        }

        public void Append(char[] buffer, int offset, int len)
        {
            char[] temp = new char[len];
            System.Array.Copy(buffer, offset, temp, 0, len);
            // The chars are encoded before storing, so lob_len grows by bytes, not chars.
            byte[] temp_buf = System.Text.Encoding.Default.GetBytes(temp);
            int temp_len = temp_buf.Length;
            if (PutLobData(ref p_Bindata, ref temp_buf[0], temp_len) < 0)
            {
                throw (new System.Exception("[E34202]:System.IOException:LOB数据写入失败"));
            }
            lob_len += temp_len;
            // Ends with EndChunkWrite, so one call stores the text, writes the end marker and
            // publishes Length.
            EndChunkWrite();
        }

        public Object Clone()
        {
            XGClob obj = new XGClob();
            int c_len = Length;
            byte[] buffer = new byte[c_len];
            // Reads from 0, so a partly read source still gives the whole value.
            Position = 0;
            int re_len = Read(buffer, 0, c_len);
            // The copy gets its own handle from BeginChunkWrite, and EndChunkWrite then sets its
            // Length to re_len; Read leaves this LOB's Position at -1.
            obj.BeginChunkWrite();
            obj.Append(buffer, 0, re_len);
            obj.EndChunkWrite();
            return obj;
        }

        public int Compare(long src_offset, XGClob clob, long dst_offset, long amount)
        {
            int len = (int)amount;
            char[] src = new char[len];
            char[] dst = new char[len];
            // Both LOBs' positions are saved and restored at the end, so a pending offset such as
            // 5 is still applied by the next Read, and a saved -1 simply stays cleared.
            int srcpos = this.Position;
            this.Position = (int)src_offset;
            // len is a byte count for Read, which returns decoded chars; when fewer than len chars
            // are decoded, the unfilled slots stay '\0' and still take part in the comparison over
            // len chars.
            this.Read(src, 0, len);
            int dstpos = clob.Position;
            clob.Position = (int)dst_offset;
            clob.Read(dst, 0, len);
            // Negative when this range sorts first, zero when both ranges are equal, positive
            // otherwise.
            int compare = String.Compare(new string(src), 0, new string(dst), 0, len);
            this.Position = srcpos;
            clob.Position = dstpos;
            return compare;

        }
        public long CopyTo(XGClob obj)
        {
            int c_len = Length;
            byte[] buffer = new byte[c_len];
            Position = 0;
            int re_len = Read(buffer, 0, c_len);
            // Appends at the target's current native write cursor and returns c_len, the source
            // Length, not re_len.
            obj.Append(buffer, 0, re_len);
            return c_len;
        }

        public long CopyTo(XGClob obj, long dst_offset)
        {
            int c_len = Length;
            byte[] buffer = new byte[c_len];
            Position = 0;
            int re_len = Read(buffer, 0, c_len);
            // This overload goes through write, so dst_offset is applied to the target's write
            // cursor before the bytes are stored.
            obj.Position = (int)dst_offset;
            obj.write(buffer, 0, re_len);
            return re_len;
        }

        public long CopyTo(long src_offset, XGClob obj, long dst_offset, long amount)
        {
            long re_len = 0;
            int c_len = (int)amount;
            byte[] buffer = new byte[c_len];
            int srcpos = this.Position;
            this.Position = (int)src_offset;
            // Reads up to amount bytes from src_offset; re, the count actually read, is what gets
            // written and returned.
            int re = Read(buffer, 0, c_len);
            obj.Position = (int)dst_offset;
            obj.write(buffer, 0, re);
            re_len = re;
            return re_len;
        }

        public int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Applies any pending offset, fetches up to count bytes into a temporary array and copies
        /// what came back into buffer at offset.
        /// </summary>
        public int Read(Byte[] buffer, int offset, int count)
        {
            int lobLen = 0;
            byte[] temp_buf = new byte[count];
            if (prePos >= 0)
            {
                if (Lob_Read_SetPos(ref p_Bindata, prePos) < 0)
                {
                    throw (new System.Exception("[E34201]:System.IndexOutOfRangeException:设定的数据偏移量 " + prePos + "无效"));
                }
                prePos = -1;
            }
            lobLen = GetLobData(ref p_Bindata, ref temp_buf[0], count);
            System.Array.Copy(temp_buf, 0, buffer, offset, lobLen);
            return (lobLen);
        }

        public int Read(char[] buffer, int offset, int count)
        {
            // This local shadows the field, so reading never changes the written-byte count.
            int lob_len = 0;
            if (prePos >= 0)
            {
                if (Lob_Read_SetPos(ref p_Bindata, prePos) < 0)
                {
                    throw (new System.Exception("[E34201]:System.IndexOutOfRangeException:设定的数据偏移量 " + prePos + "无效"));
                }
                prePos = -1;
            }
            byte[] temp = new byte[count];
            // count must be at least 1, since temp[0] is passed as the receive address.
            lob_len = GetLobData(ref p_Bindata, ref temp[0], count);
            int err_code = lob_len;
            // The bytes are decoded as write(char[]) encoded them, so count is in bytes and the
            // return value in chars.
            char[] datatemp = System.Text.Encoding.Default.GetChars(temp, 0, lob_len);
            // err_code now holds chars, not a native code; with an encoding that uses two bytes
            // per char, reading 8 bytes returns 4.
            err_code = datatemp.Length;
            System.Array.Copy(datatemp, 0, buffer, offset, err_code);
            return err_code;
        }

        public long Seek(long offset, SeekOrigin origin)
        {

            return 0;
        }

        public int write(char[] buffer, int offset, int count)
        {
            int put_len;
            char[] data = new char[count];
            System.Array.Copy(buffer, offset, data, 0, count);
            // The byte count after encoding is what is stored, added to lob_len and returned; with
            // two bytes per char, 3 chars return 6, and count 0 throws on bytes[0].
            byte[] bytes = System.Text.Encoding.Default.GetBytes(data);
            put_len = bytes.Length;
            if (prePos >= 0)
            {
                if (Lob_Write_SetPos(ref p_Bindata, prePos) < 0)
                {
                    throw (new System.Exception("[E34201]:System.IndexOutOfRangeException:设定的数据偏移量 " + prePos + "无效"));
                }
                prePos = -1;
            }

            int err_code = PutLobData(ref p_Bindata, ref bytes[0], put_len);
            if (err_code < 0)
            {
                throw (new System.Exception("[E34202]:System.IOException:LOB数据写入失败 " + err_code));
            }
            lob_len += put_len;
            return put_len;
        }

        /// <summary>
        /// ~XGClob()
        /// </summary>
        ~XGClob()
        {
            // Only a handle not yet zeroed by Dispose is released.
            if (p_Bindata != System.IntPtr.Zero)
            {
                Close();

            }
        }
    }
}
