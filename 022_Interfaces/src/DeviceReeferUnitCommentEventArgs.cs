/*
 * Carries a reefer unit comment and a maximum length for it. The comment starts empty and the
 * maximum starts at 0.
 */
namespace Interfaces
{
    public class DeviceReeferUnitCommentEventArgs :
        DeviceEventArgs
    {
        string m_reeferUnitComment;
        int m_maxReeferUnitCommentLength;

        public DeviceReeferUnitCommentEventArgs(DeviceRequestType requestType)
            : base(requestType)
        {
            m_reeferUnitComment = string.Empty;
            m_maxReeferUnitCommentLength = 0;
        }

        public string ReeferUnitComment
        {
            get { return m_reeferUnitComment; }
            set { m_reeferUnitComment = value; }
        }

        /// <summary>
        /// Nothing in this class checks the comment against this length, so any limit is applied
        /// elsewhere.
        /// </summary>
        public int MaxReeferUnitCommentLength
        {
            get { return m_maxReeferUnitCommentLength; }
            set { m_maxReeferUnitCommentLength = value; }
        }
    }
}
