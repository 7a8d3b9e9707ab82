/*
 * Holds one message's id, sender, exchange id and file name. The constructor takes them as id,
 * from, exchId, filename.
 */
using System;

namespace MelveLin.network
{
    public class HttpMsgInfo
    {
        public String Id { get; set; }

        public String ExchangeId { get; set; }

        public String Filename { get; set; }

        public String From { get; set; }

        public HttpMsgInfo(String id, String from, String exchId, String filename)
        {
            Id = id;
            From = from;
            ExchangeId = exchId;
            Filename = filename;
        }
    }
}
