/*
 * Parameter object that holds one settable URL string and nothing else.
 */
namespace AccountConfig
{
    public class DisplayCertificateParams
    {
        public string URL { get; set; }
    }
}
