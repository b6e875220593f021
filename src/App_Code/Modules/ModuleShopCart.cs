/*
 * Renders the shopping-cart module by building one linked summary line from the cart's row count
 * and ShopCart.CalMoney. The line is stored in the template context as OrderText, and RenderAct
 * then renders the template with that context. The constructors either load by id through Load or
 * pass a DataRow to the base.
 */
using System;
using System.Data;
using SiteBuilder.Web;
using Velleto.Db;
using Activa.LazyParser;

namespace SiteBuilder.Modules
{
    /// <summary>
    /// 购物车模块
    /// </summary>
    public class ModuleShopCart : ModuleAbstract
    {
        /// <summary>
        /// 默认构造
        /// </summary>
        public ModuleShopCart()
        {
        }
        /// <summary>
        /// 从数据库加载数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ModleID"></param>
        public ModuleShopCart(DbLib db,int ModleID)
        {
            Load(db,ModleID);
        }
        /// <summary>
        /// 加载模块信息
        /// </summary>
        /// <param name="modleInfo"></param>
        public ModuleShopCart(DataRow modleInfo):base(modleInfo)
        {
            
        }

        public override string Render(string tpldata, SiteDataAdapter dataAdapter)
        {
            ParserContext context = SetPublicTplVars(dataAdapter);
            context.AddType("Common", typeof(Common));

            //订单内容
            string OrderText
                = "<a href='ProductOrder.aspx' target='_blank'>"
                + Common.lg("cartin")
                + "<b>{0}</b> "
                + Common.lg("product")
                + "，"
                + Common.lg("ordermount")
                + "<b>{1}</b> "
                + Common.lg("yuan")
                + "</a>";

            // Placeholder {0} receives the number of rows in the cart table and {1} the computed
            // amount. For example, 3 rows and 150 produce <b>3</b> and <b>150</b> inside the link
            // text.
            OrderText = string.Format(OrderText, ShopCart.GetCartProduct().Rows.Count, ShopCart.CalMoney());
            context.Set<string>("OrderText", OrderText);

            return RenderAct(context, tpldata);
        }
    }
}
