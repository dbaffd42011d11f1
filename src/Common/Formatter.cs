namespace brideVo.Common
{
    /// <summary>
    /// A channel's template: the body holds the placeholder %%=MESSAGE=%%.
    /// </summary>
    public class Formatter
    {
        public string header;
        public string body;
        public string footer;
        public string[] attachments;
    }
}
