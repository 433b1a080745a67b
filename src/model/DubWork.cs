/*
 * One sample work: its name, its voice actor and its price.
 */
using System;

namespace elteNia.model
{
    /// <summary>
    /// 配音老师的样音，价格单位为分
    /// </summary>
    public class DubWork
    {
        public String name { get; set; }
        public String dubber { get; set; }
        public float price { get; set; }
    }
}
