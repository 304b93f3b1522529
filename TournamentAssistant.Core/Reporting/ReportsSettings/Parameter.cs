/*
 * Name, runtime Type and boxed value of one report parameter; nothing here checks the value
 * against ParameterType.
 */
using System;

namespace TournamentAssistant.Core.Reporting.ReportsSettings
{
    public class Parameter
    {
        public string ParameterName { get; set; }
        public Type ParameterType { get; set; }
        public object ParameterValue { get; set; }
    }
}
