/*
 * Holds names, Base64 images and a date for a footer; Date defaults to the local creation time
 * formatted dd.MM.yyyy, not the time of use.
 */
using System;
using TournamentAssistant.Core.Entities;

namespace TournamentAssistant.Core.Models
{
    public class FooterTemplateData
    {
        public string JudgeName { get; set; }

        public string SecretaryName { get; set; }

        public string JudgeSignatureBase64 { get; set; }

        public string SecretarySignatureBase64 { get; set; }

        public string StampBase64 { get; set; }

        public string Date { get; set; } = DateTime.Now.ToString("dd.MM.yyyy");
    }
}
