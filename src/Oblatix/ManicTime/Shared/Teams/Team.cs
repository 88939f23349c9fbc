namespace Oblatix.ManicTime.Shared.Teams;

public enum TeamType
{
	Default,
	Management,
	AdministrationScope
}

public record TeamMember(int UserId, int? EnvironmentId);

public record Team(int Id, string Name, TeamType Type, TeamMember[] Members);

public record UserTeam(int UserId, Team Team);

public record TeamSaved;
