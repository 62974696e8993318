/*
 * Request naming a modpack zip by path; the constructor sets nothing.
 */
namespace FenlaLia.Contract.Modpack
{
    public class GetModpackZipInfoArgs : BaseServiceRequest<GetModpackZipInfoArgs>
    {
        public string SourceZipPath { get; set; }

        public GetModpackZipInfoArgs()
        {
        }
    }
}
