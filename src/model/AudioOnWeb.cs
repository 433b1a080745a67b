/*
 * Named audio clip at a URL, one sample of an AuditionPerson.
 */
using System;

namespace elteNia.model
{
    public class AudioOnWeb
    {
        public String name { get; set; }
        public String url { get; set; }
    }
}
