/*
 * A static value, so it survives page navigation until overwritten.
 */
using System;

namespace elteNia.model
{
    /// <summary>
    /// 页面之间传递的参数
    /// </summary>
    public class PageLoadParameter
    {
        public static String WorksPageParameter { get; set; }
    }
}
