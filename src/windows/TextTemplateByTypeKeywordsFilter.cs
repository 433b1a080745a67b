/*
 * A list-view predicate over TextTemplate items. An item passes when its type equals the chosen
 * type, or the type is "全部", which accepts every type. A non-blank keyword must also appear in the
 * content, matched case-sensitively. Anything that is not a TextTemplate is rejected.
 */
using elteNia.model;

namespace elteNia.windows
{
    /// <summary>
    /// 按类型和关键字过滤文本模板
    /// </summary>
    internal class TextTemplateByTypeKeywordsFilter
    {
        private string type;
        private string keyword;

        public TextTemplateByTypeKeywordsFilter(string type, string keyword)
        {
            this.type = type;
            this.keyword = keyword;
        }

        internal bool FilterItem(object obj)
        {
            TextTemplate template = obj as TextTemplate;
            if (template == null)
            {
                return false;
            }
            if (!"全部".Equals(type) && !template.type.Equals(type))
            {
                return false;
            }
            if (!string.IsNullOrWhiteSpace(keyword) && !template.Content.Contains(keyword))
            {
                return false;
            }
            return true;
        }
    }
}
