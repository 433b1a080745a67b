/*
 * Sample text content grouped under a type label.
 */
using System;

namespace elteNia.model
{
    public class TextTemplate
    {
        public String type { get; set; }
        public String Content { get; set; }
    }
}
