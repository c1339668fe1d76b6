/*
 * Wraps a native xugusql LOB handle for binary data. A writer calls BeginChunkWrite to create the
 * handle, calls write one or more times, then calls EndChunkWrite to mark the end and copy the
 * running byte count into Length. A reader sets Position and calls Read. Position is a one-shot
 * offset: Read applies it to the native read cursor and then clears it. Close and Dispose release
 * the handle, and the finalizer does so only while p_Bindata is non-zero.
 */
using System;
using System.Runtime.InteropServices;

namespace DalviZo
{
    public class XGBlob : IDisposable
    {
        /// <summary>
        /// Native LOB handle, passed by ref to every native call; Dispose zeroes it so the
        /// finalizer skips a second release.
        /// </summary>
        public System.IntPtr p_Bindata;

        /// <summary>
        /// Bytes accepted by write since construction or the last Close; EndChunkWrite publishes
        /// this into Length.
        /// </summary>
        protected int lob_len;
        protected int prePos;
        public int Length;

        /// <summary>
        /// 创建对象（Lob对象）
        /// </summary>

        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Create_Lob(out System.IntPtr pBindata);
        /// <summary>
        /// Each native function has a private static wrapper that forwards its arguments unchanged.
        /// </summary>
        private static int CreateLob(out System.IntPtr pBindata)
        {
            return XGBlob.XGC_Create_Lob(out pBindata);
        }


        /// <summary>
        /// 写入数据
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Put_Lob_data(ref System.IntPtr pBindata, ref byte data, int len);

        private static int PutLobData(ref System.IntPtr pBindata, ref byte data, int len)
        {
            return XGBlob.XGC_Put_Lob_data(ref pBindata, ref data, len);
        }


        /// <summary>
        /// 读取数据
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Get_Lob_data(ref System.IntPtr pBindata, ref byte data, int len);
        private static int GetLobData(ref System.IntPtr pBindata, ref byte data, int len)
        {
            return XGBlob.XGC_Get_Lob_data(ref pBindata, ref data, len);
        }


        /// <summary>
        /// 释放lob缓存
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_Distroy_Lob(ref System.IntPtr pBindata);
        private static int ReleaseLob(ref System.IntPtr pBindata)
        {
            return XGBlob.XGC_Distroy_Lob(ref pBindata);
        }

        /// <summary>
        ///写定位
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_LobWrite_SetPos(ref System.IntPtr pBindata, int Pos);
        private static int Lob_Write_SetPos(ref System.IntPtr pBindata, int Pos)
        {
            return XGBlob.XGC_LobWrite_SetPos(ref pBindata, Pos);
        }


        /// <summary>
        /// 读定位
        /// </summary>
        [DllImport("xugusql", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int XGC_LobRead_SetPos(ref System.IntPtr pBindata, int Pos);
        private static int Lob_Read_SetPos(ref System.IntPtr pBindata, int Pos)
        {
            return XGBlob.XGC_LobRead_SetPos(ref pBindata, Pos);
        }


        public XGBlob()
        {
            // prePos is not set here, so it keeps its default of 0 and the first Read seeks to
            // offset 0.
            lob_len = 0;
        }

        public int Position
        {
            get { return (prePos); }
            set
            {
                prePos = value;
            }
        }

        public int Read(Byte[] buffer, int offset, int count)
        {
            int lobLen = 0;
            // count must be at least 1 because temp_buf[0] is passed by reference as the start of
            // the receive area.
            byte[] temp_buf = new byte[count];
            // A pending offset is sent to the native read cursor first; afterwards Position reads
            // back -1 and later calls continue from wherever the native cursor stands.
            if (prePos >= 0)
            {
                if (Lob_Read_SetPos(ref p_Bindata, prePos) < 0)
                {
                    throw (new System.Exception("[E34201]:System.IndexOutOfRangeException:设定的数据偏移量 " + prePos + "无效"));
                }
                prePos = -1;
            }
            lobLen = GetLobData(ref p_Bindata, ref temp_buf[0], count);
            // Only lobLen bytes are copied, so a short read leaves the rest of buffer untouched;
            // count 100 with 40 returned fills buffer[offset] to buffer[offset+39].
            System.Array.Copy(temp_buf, 0, buffer, offset, lobLen);
            return (lobLen);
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
            // A length of -1 marks the end of the chunked write; the byte passed only has to be
            // addressable. The total written is published into Length, as XGClob does.
            PutLobData(ref p_Bindata, ref zeroByte[0], -1);
            Length = lob_len;
        }

        /// <summary>
        /// 写LOB数据
        /// </summary>
        public int write(byte[] b_data, int index, int length)
        {
            // Passing ref b_data[index] gives the native call the address of that element, so the
            // bytes from index onward are what it receives.
            int put_len = PutLobData(ref p_Bindata, ref b_data[index], length);
            // The native call returns the bytes it took, or a negative code when the write failed.
            if (put_len < 0)
            {
                throw (new System.Exception("[E34202]:System.IOException:LOB数据写入失败 " + put_len));
            }
            // Two writes of 10 and 6 bytes make EndChunkWrite set Length to 16.
            lob_len += put_len;
            return (put_len);
        }


        /// <summary>
        /// 关闭LOB对象（释放资源）
        /// </summary>
        public void Close()
        {
            ReleaseLob(ref p_Bindata);

            // The handle itself is left as is; only Dispose zeroes it.
            lob_len = 0;
        }

        public void Dispose()
        {
            this.Close();
            this.p_Bindata = System.IntPtr.Zero; // Lob为预先分配的内存空间！！
        }
        /// <summary>
        /// ~XGBlob()
        /// </summary>
        ~XGBlob()
        {
            if (p_Bindata != System.IntPtr.Zero)
            {
                Close();

            }

        }
    }
}
