/*
 * A voice actor or voice entry with display name, prices, service credentials and sample clips.
 * The three-argument constructor fills only name, price text and samples; every other property
 * keeps its default (null, zero or false).
 */
using System;
using System.Collections.Generic;

namespace elteNia.model
{
    /// <summary>
    /// 发音人（配音老师），价格单位为分
    /// </summary>
    public class AuditionPerson
    {
        public AuditionPerson()
        {
        }

        public AuditionPerson(String name, String priceText, List<AudioOnWeb> audios)
        {
            this.name = name;
            this.priceText = priceText;
            this.audios = audios;
        }

        /// <summary>
        /// Selection flag that starts false.
        /// </summary>
        public bool ischecked { get; set; }
        public String id { get; set; }
        public String name { get; set; }
        public String type { get; set; }
        public String scene { get; set; }
        public String appId { get; set; }
        public String secretKey { get; set; }
        public String appKey { get; set; }
        public float price { get; set; }
        public float minPrice { get; set; }
        /// <summary>
        /// Display text set apart from price; it is never computed from price here.
        /// </summary>
        public String priceText { get; set; }
        public List<AudioOnWeb> audios { get; set; }
    }
}
