/*
 * Signature block data for two judges, each with title, name, info and signature strings, plus a
 * stamp string. Two flags cover whether signatures and stamp are displayed and whether the stamp
 * goes over the secretary's signature.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class ReportSignsModel
    {
        public string Judge1Title { get; set; }
        public string Judge1Fio { get; set; }
        public string Judge1Info { get; set; }
        public string Judge1Signature { get; set; }

        public string Judge2Title { get; set; }
        public string Judge2Fio { get; set; }
        public string Judge2Info { get; set; }
        public string Judge2Signature { get; set; }

        public string Stamp { get; set; }

        public bool DisplaySignaturesAndStamp { get; set; }

        public bool StampOverSignatureOfSecretary { get; set; }
    }
}
