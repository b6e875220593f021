/*
 * Keeps a shopping cart as a DataTable in the ASP.NET session under the key "ShopCart", so every
 * static member needs a current request with session state. Reads go through GetCartProduct, which
 * returns the stored table or a fresh empty one from CreateCartProduct. SetProduct and
 * RemoveProduct change that table and write it back to the session, and CalMoney sums it. GetXml
 * and GetCartProductFromXml turn a cart into DataSet XML and back into a table with the same typed
 * columns and key.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.IO;
using System.Xml;

namespace SiteBuilder.Web
{
    /// <summary>
    /// 购物车操件
    /// </summary>
    public class ShopCart
    {
        /// <summary>
        /// Request
        /// </summary>
        private static HttpRequest Request { get { return HttpContext.Current.Request; } }
        /// <summary>
        /// Response
        /// </summary>
        private static HttpResponse Response { get { return HttpContext.Current.Response; } }
        /// <summary>
        /// Server
        /// </summary>
        private static HttpServerUtility Server { get { return HttpContext.Current.Server; } }
        /// <summary>
        /// Session
        /// </summary>
        private static HttpSessionState Session { get { return HttpContext.Current.Session; } }

        public ShopCart()
        { }

        /// <summary>
        /// 读取商城
        /// </summary>
        public static DataTable GetCartProduct()
        {
            // An empty table made here is not stored; it reaches the session only when SetProduct
            // or RemoveProduct writes it back.
            if (Session["ShopCart"] != null)
                return (DataTable)Session["ShopCart"];
            else
                return CreateCartProduct();
        }

        /// <summary>
        /// 增加商品
        /// </summary>
        public static void SetProduct(int ProductID, String ProductName, int ProductNum, decimal ProductPrice)
        {
            DataTable dt = GetCartProduct();
            bool IsNew = true;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Both sides are turned into strings, so the int column value 5 matches the
                // ProductID 5.
                if (dt.Rows[i]["ProductID"].ToString() == ProductID.ToString())
                {
                    // The quantity is replaced, not added: a row with ID 5 and quantity 2 ends up
                    // with quantity 3 after SetProduct(5, ..., 3, ...). The name and price keep
                    // their first values.
                    dt.Rows[i]["ProductNum"] = ProductNum;
                    IsNew = false;
                    break;
                }
            }

            if (IsNew)
            {
                DataRow dr = dt.NewRow();
                dr["ProductID"] = ProductID;
                dr["ProductName"] = ProductName;
                dr["ProductNum"] = ProductNum;
                dr["ProductPrice"] = ProductPrice;
                dt.Rows.Add(dr);
            }

            // Writing back is needed for a cart that did not exist yet, because the new table from
            // GetCartProduct is not in the session.
            Session["ShopCart"] = dt;
        }

        /// <summary>
        /// 移除商品
        /// </summary>
        public static void RemoveProduct(int ProductID)
        {
            DataTable dt = GetCartProduct();

            // The primary key on ProductID allows at most one matching row.
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["ProductID"].ToString() == ProductID.ToString())
                {
                    // Removing a row changes the collection being enumerated, so the loop stops
                    // right after the removal.
                    dt.Rows.Remove(dr);
                    break;
                }
            }

            Session["ShopCart"] = dt;
        }

        /// <summary>
        /// 计算产品总价
        /// </summary>
        public static decimal CalMoney()
        {
            DataTable dt = GetCartProduct();
            decimal total = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
                total = total + (Convert.ToInt32(dt.Rows[i]["ProductNum"]) * Convert.ToDecimal(dt.Rows[i]["ProductPrice"]));

            return total;
        }

        /// <summary>
        /// 清空购物车
        /// </summary>
        public static void Clear()
        {
            // With the key gone, the next GetCartProduct returns a new empty table.
            Session.Remove("ShopCart");
        }

        /// <summary>
        /// 获取购物车XML
        /// </summary>
        public static string GetXml()
        {
            DataTable dt = GetCartProduct();
            DataSet ds = new DataSet();
            // A table can belong to only one DataSet, so a copy is added and the session table
            // stays outside it.
            ds.Tables.Add(dt.Copy());

            return ds.GetXml();
        }

        /// <summary>
        /// Convert Dataset From XML
        /// </summary>
        public static DataTable GetCartProductFromXml(string xml)
        {
            StringReader sr = new StringReader(xml);
            DataSet ds = new DataSet();
            XmlReaderSettings settings = new XmlReaderSettings();
            // The reader rejects DTDs and resolves no external resources while parsing the given
            // string.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(sr, settings))
            {
                ds.ReadXml(reader);
            }
            sr.Close();

            // Rebuilding into a table from CreateCartProduct gives the result the same column
            // types and primary key as a session cart. A ProductID that appears twice in the XML
            // makes Rows.Add throw.
            DataTable dt = CreateCartProduct();
            //空购物车的XML没有表
            for (int i = 0; ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = dt.NewRow();
                // Only the first table of the parsed DataSet is read, and each value is converted
                // to its column's type.
                dr["ProductID"] = Convert.ToInt32(ds.Tables[0].Rows[i]["ProductID"]);
                dr["ProductName"] = ds.Tables[0].Rows[i]["ProductName"];
                dr["ProductNum"] = Convert.ToInt32(ds.Tables[0].Rows[i]["ProductNum"]);
                dr["ProductPrice"] = Convert.ToDecimal(ds.Tables[0].Rows[i]["ProductPrice"]);
                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// 创建产品
        /// </summary>
        private static DataTable CreateCartProduct()
        {
            DataTable dt = new DataTable();
            // The table name becomes the element name of each row in the XML from GetXml.
            dt.TableName = "OrderGoods";
            dt.Columns.Add(new DataColumn("ProductID", typeof(int)));
            dt.Columns.Add(new DataColumn("ProductName", typeof(string)));
            dt.Columns.Add(new DataColumn("ProductNum", typeof(int)));
            dt.Columns.Add(new DataColumn("ProductPrice", typeof(decimal)));
            // The key makes Rows.Add reject a second row with the same ProductID.
            dt.PrimaryKey = new DataColumn[] { dt.Columns["ProductID"] };
            return dt;
        }
    }
}
