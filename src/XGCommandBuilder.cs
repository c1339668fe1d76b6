/*
 * Generates the SQL and parameter names that ADO.NET's DbCommandBuilder needs for an
 * XGDataAdapter. Parameter names get a ':p' prefix while the generated SQL uses '?' markers. The
 * adapter's RowUpdating event is forwarded to the base handler, which builds the missing command
 * for each updated row. The adapter is held both by the base and in m_DataAdapter, and the base
 * attaches and detaches the event through SetRowUpdatingHandler whenever its adapter changes.
 */
using System;
using System.Data.Common;
using System.Text;
using System.Globalization;
using System.Data;


namespace DalviZo
{
    //
    // 摘要:
    //     表示将DbParameter的参数值改变后矫正sql语句
    public  class XGCommandBuilder : System.Data.Common.DbCommandBuilder
    {
        private  XGDataAdapter m_DataAdapter;
        public XGDataAdapter DataAdapter
        {
            get { return m_DataAdapter; }
            // Setting base.DataAdapter runs SetRowUpdatingHandler, which already stores a new
            // adapter in m_DataAdapter; the second assignment also keeps null in step, since the
            // base only detaches in that case.
            set { base.DataAdapter = value; m_DataAdapter = value; }
        }
        public XGCommandBuilder() : base()
        {

        }
        public XGCommandBuilder(XGDataAdapter adapter) : base()
        {
            m_DataAdapter = adapter;
            base.DataAdapter = adapter;
        }

        public void On_RowUpdating(object sender, XGRowUpdatingEventArgs e)
        {
            Console.WriteLine("CommmandBuilder On_RowUpdating ");
            this.RowUpdatingHandler(e);
        }
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow datarow, StatementType statementType, bool whereClause)
        {
            // Only casts; a parameter of any other type throws InvalidCastException.
            XGParameters xgparameter = (XGParameters)parameter;
        }
        protected override string GetParameterName(int parameterOrdinal)
        {
            // Ordinal 3 gives ':p3'; the invariant culture keeps the digits unlocalized.
            return string.Format(CultureInfo.InvariantCulture, ":p{0}",
            parameterOrdinal.ToString(CultureInfo.InvariantCulture));
        }
        protected override string GetParameterName(string parameterName)
        {
            // Blanks are dropped and characters replaced in this order, so 'Unit Price (%)'
            // becomes ':pUnitPrice_ob__pct__cb_'.
            StringBuilder rbldr = new StringBuilder(parameterName);
            rbldr.Replace(" ", "");
            rbldr.Replace("/", "_per_");
            rbldr.Replace("-", "_");
            rbldr.Replace(")", "_cb_");
            rbldr.Replace("(", "_ob_");
            rbldr.Replace("%", "_pct_");
            rbldr.Replace("<", "_lt_");
            rbldr.Replace(">", "_gt_");
            rbldr.Replace(".", "_pt_");

            return string.Format(CultureInfo.InvariantCulture, ":p{0}",
             rbldr.ToString());


        }
        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return "?";
        }
        /// <summary>
        /// The adapter is cast to XGDataAdapter, so any other adapter type throws
        /// InvalidCastException here. The base calls this with the adapter it still holds to
        /// take the handler off, and with a new one to attach it.
        /// </summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            if (adapter == base.DataAdapter)
            {
                ((XGDataAdapter)adapter).RowUpdating -= On_RowUpdating;
                return;
            }
            m_DataAdapter = (XGDataAdapter)adapter;
            m_DataAdapter.RowUpdating += On_RowUpdating;
        }
        
    }
}
