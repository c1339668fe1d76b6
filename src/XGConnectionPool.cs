using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Data.Common;
using System.Xml.Linq;

namespace DalviZo
{
    public class XGConnectionPool
    {
        string m_ipstr;
        int m_port;
        string m_dbname;
        string m_user;
        string m_password;
        string m_charset;
        string m_autocommit;
        int m_min_cons;
        int m_max_cons;
        int n_active;
        int m_outtime;
        ArrayList m_con_list;
        ArrayList m_con_inuse_list;

        /// <summary>
        /// Defaults: port 5138, between 3 and 5 connections, GBK charset, autocommit on and a
        /// 60-second wait limit.
        /// </summary>
        public XGConnectionPool()
        {
            this.m_ipstr = "";
            this.m_port = 5138;
            this.m_dbname = "";
            this.m_user = "";
            this.m_password = "";
            this.m_min_cons = 3;
            this.m_max_cons = 5;
            this.m_charset = "GBK";
            this.m_autocommit = "on";
            this.m_outtime = 60;
        }
        /// <summary>
        /// 设置数据库连接IP地址
        /// </summary>
        /// <param name="ip_str">IP地址</param>
        public void SetConnAttribute_IP(string ip_str)
        {
            this.m_ipstr = ip_str;
        }
        /// <summary>
        /// 设置数据库连接端口
        /// </summary>
        /// <param name="port">Port</param>
        public void SetConnAttribute_Port(int port)
        {
            this.m_port = port;
        }
        /// <summary>
        /// 设置数据库连接名称
        /// </summary>
        /// <param name="dbname">数据库名称</param>
        public void SetConnAttribute_DataBase(string dbname)
        {
            this.m_dbname = dbname;
        }

        public void SetConnAttribute_User(string user)
        {
            this.m_user = user;
        }
        public void SetConnAttribute_Password(string password)
        {
            this.m_password = password;
        }
        /// <summary>
        /// 设置数据库字符集
        /// </summary>
        /// <param name="charset">字符集</param>
        public void SetConnAttribute_charset(string charset)
        {
            // Anything other than utf8 or utf-8, in any case, falls back to GBK.
            if (charset.ToLower() == "utf8" || charset.ToLower() == "utf-8")
            {
                this.m_charset = "UTF8";
            }
            else
            {
                this.m_charset = "GBK";
            }
        }
        /// <summary>
        /// 设置数据库是否提交
        /// </summary>
        /// <param name="autocommit">on</param>
        public void SetConnAttribute_Autocommit(string autocommit)
        {
            if (autocommit.ToLower() == "off" || autocommit.ToLower() == "false")
            {
                this.m_autocommit = "OFF";
            }
            else
            {
                this.m_autocommit = "ON";
            }
        }
        /// <summary>
        /// 设置连接池最小连接数量max=999,min=1
        /// </summary>
        /// <param name="mins">最小连接数量</param>
        public void SetConnAttribute_MinPoolconns(int mins)
        {
            // Neither setter checks the minimum against the maximum.
            if (mins < 1 || mins > 999)
            {
                throw new Exception("[E34311]:System.PoolnumOutOfRangeException:连接池最小连接数非法。");
            }
            else
            {
                this.m_min_cons = mins;
            }
        }
        /// <summary>
        /// 设置连接池最大连接数量max=999,min=1
        /// </summary>
        /// <param name="maxs">最大连接数</param>
        public void SetConnAttribute_MaxPoolconns(int maxs)
        {
            if (maxs < 1 || maxs > 999)
            {
                throw new Exception("[E34312]:System.PoolnumOutOfRangeException:连接池最大连接数非法。");
            }
            else
            {
                this.m_max_cons = maxs;
            }
        }
        /// <summary>
        /// 设置连接等待超时时间
        /// </summary>
        /// <param name="ntime">超时是时间单位秒数</param>
        public void SetConnAttribute_TimeOut(int ntime)
        {
            // A value of 0 or less disables the timeout in GetConnection, so the wait loop never
            // gives up.
            this.m_outtime = ntime;
        }
        /// <summary>
        /// 从连接池获取连接
        /// </summary>
        /// <returns> 返回一个XGConnection连接</returns>
        public XGConnection GetConnection()
        {
            XGConnection newConn = null;
            // All four fields are required. The port, charset and autocommit setting have
            // defaults.
            if (this.m_ipstr == "" || this.m_dbname == "" || this.m_user == "" || this.m_password == "")
            {
                throw new Exception("[E34313]:System.ConnAttibuteLessException:连接参数缺少。");
            }
            int i = 0;
            // The pool is built lazily on the first request and rebuilt whenever n_active drops
            // back to 0. The lists are in place before the first open, so the connections opened
            // before a failing one stay in the pool and are counted.
            lock (this)
            {
                if (this.n_active == 0)//第一个连接创建时，初始化连接池的内容; n_active：当前活动连接数量
                {
                    ArrayList initial_list = new ArrayList();
                    this.m_con_inuse_list = new ArrayList();
                    this.m_con_list = initial_list;
                    for (i = 0; i < this.m_min_cons; i++)//初始化 m_min_cons 数量的连接
                    {
                        newConn = this.make_conn();
                        this.n_active++;
                        initial_list.Add(newConn); //将连接送到可用列表 m_con_list
                    }
                }
            }
            int outTime_Count = 0;
            while (true)//使用循环尝试获取可用连接
            {
                // The lists and counts are changed only under the pool's lock; the wait below is
                // outside it, so connections can come back meanwhile.
                lock (this)
                {
                    if (this.m_con_list.Count > 0)//尝试从 m_con_list 连接列表中获取可用连接
                    {
                        newConn = (XGConnection)this.m_con_list[0];
                        this.m_con_list.RemoveAt(0);
                        // A connection still in state 1 came straight from make_conn and has no
                        // callback yet. A returned connection is in state 2, already subscribed, and
                        // is reset to 1 and Open, so the handler is never added twice.
                        if (newConn.state == 1) //更改连接的脱离连接池的回调方法
                        {
                            newConn.return_conn += new ReturntoPool(Return_conntoPool);
                        }
                        else//内部已经释放的连接标记
                        {
                            newConn.state = 1;
                            newConn.m_state = System.Data.ConnectionState.Open;
                        }
                        newConn.use_pool = true;
                        this.m_con_inuse_list.Add(newConn);
                        return newConn;//直接退出循环
                    }
                    // With no idle connection, all of them are in use; another is created while fewer
                    // than m_max_cons are, so the total never exceeds the maximum. That holds also after
                    // a disposed connection left fewer than m_min_cons.
                    if (this.m_con_inuse_list.Count < this.m_max_cons)//可用连接列表为空，但是连接中正在使用的连接过多，申请增加临时连接
                    {
                        newConn = this.make_conn();
                        newConn.return_conn += new ReturntoPool(Return_conntoPool);
                        this.n_active++;
                        newConn.use_pool = true;
                        this.m_con_inuse_list.Add(newConn);
                        return newConn;//直接退出循环
                    }
                }
                //list连接池为组，并且连接量已经达到最大量
                Thread.Sleep(100);//等待100ms再尝试
                // The wait is counted in 100 ms steps, so the limit triggers after about m_outtime
                // seconds.
                outTime_Count+=100;
                if (this.m_outtime > 0 && (outTime_Count / 1000) >= this.m_outtime)
                {
                    throw new Exception("[E34313]:System.WaitConnTimeOutException:连接分配等候超时。");
                }
            }
        }

        /// <summary>
        /// 回收归还连接的回调方法
        /// </summary>
        /// <param name="Conn">要回收的连接，生命周期为线程</param>
        private void Return_conntoPool(XGConnection Conn)
        {
            lock (this)
            {
                this.m_con_inuse_list.Remove(Conn);
                // use_pool is false only when the connection called its own Dispose. That connection
                // is closed for good and removed from the count instead of being requeued.
                if (Conn.use_pool)
                {
                    this.m_con_list.Add(Conn);
                }
                else //连接池的管理的创建的连接销毁时从列表中移除
                {
                    Conn.Dispose();
                    this.n_active--;
                }
            }
        }

        /// <summary>
        /// 释放连接池
        /// </summary>
        public void Dispose()
        {
            //使用读取的方式释放可用连接列表的池连接，计数减少n_active
            while (this.m_con_list != null && this.m_con_list.Count > 0)
            {
                XGConnection c = (XGConnection)this.m_con_list[0];
                this.m_con_list.RemoveAt(0);
                // Idle pool connections still have use_pool set, so their Dispose returns them
                // into m_con_list through the callback. As a result, this loop may see the same
                // connections again.
                if (c.use_pool == false)
                {
                    this.n_active--;
                }
                c.Dispose();
            }
            //使用读取的方式释放繁忙连接列表的池连接，计数减少n_active，解除触发时间
            while (this.m_con_inuse_list != null && this.m_con_inuse_list.Count > 0)
            {
                XGConnection c = (XGConnection)this.m_con_inuse_list[0];
                this.m_con_inuse_list.RemoveAt(0);
                // Busy connections are detached and left open for their users. Once use_pool is
                // cleared, their own Close or Dispose releases them natively.
                c.use_pool = false;//解除使用连接池管理标记
                c.return_conn -= new ReturntoPool(Return_conntoPool);//解除事件触发器
                this.n_active--;
            }
        }

        /// <summary>
        /// 创建新的数据库连接
        /// </summary>
        /// <returns></returns>
        private XGConnection make_conn()
        {
            // The password and every other field are joined verbatim, so a value containing ';'
            // would break the key=value format.
            string conn_str = "IP=" + this.m_ipstr + ";DB=" + this.m_dbname + ";USER=" + this.m_user + ";PWD=" + this.m_password + ";Port=" + this.m_port.ToString() + ";CHAR_SET=" + this.m_charset + ";autocommit=" + this.m_autocommit;
            XGConnection newConn = new XGConnection(conn_str);
            newConn.Open();
            return newConn;
        }
    }
}
