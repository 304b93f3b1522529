/*
 * Roles a person may hold on the competition jury, numbered from zero, with Other as the last
 * value.
 */
namespace TournamentAssistant.Core.Enums
{
    public enum GroundJuryStatus
    {
        MainJudge = 0,
        ChiefSecretary = 1,
        DeputyMainJudge = 2,
        Doctor = 3,
        Referee = 4,
        SideJudge = 5,
        RefereeTimekeeper = 6,
        IntermediaryAssistant = 7,
        AppelationJury = 8,
        RingMaster = 9,
        Other = 10
    }
}
