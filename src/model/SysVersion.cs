/*
 * A version string with the URL where that version is offered.
 */
using System;

namespace elteNia.model
{
    public class SysVersion
    {
        public String version { get; set; }
        public String url { get; set; }
    }
}
