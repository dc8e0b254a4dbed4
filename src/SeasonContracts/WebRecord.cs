/*
 * Holds web page content as a serializable record and prints it after the result status.
 */
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// Web网页的内容，方便显示一些特殊的信息。
    /// </summary>
    [DataContract]
    public class WebRecord : RecordBase
    {
        /// <summary>
        /// Web网页的内容。
        /// </summary>
        [DataMember]
        public string Content { get; set; }
        public override string ToString()
        {
            return this.ResultStatus + " " + this.Content;
        }

    }
}
