namespace brideVo.Common
{
    /// <summary>
    /// A message on its way out through a channel and a gateway.
    /// </summary>
    public class brideVoOutBoundMessage
    {
        public string MessageCatCode { get; set; }

        public string GroupId { get; set; }

        public string MessageContent { get; set; }
    }
}
