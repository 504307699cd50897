/*
 * Result of a speech job, echoing the caller's token and text.
 */
namespace Content.VITS.MoeGoe.Scritps
{
    public class VITSResponse
    {
        public string filePath;
        public string content;
        public long token;
        public bool success;
        public string error;
    }
}
