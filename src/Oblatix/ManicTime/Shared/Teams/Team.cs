namespace Oblatix.ManicTime.Shared.Teams;

public enum TeamType
{
	Default,
	Management,
	AdministrationScope
}

/// <summary>A member of a team: the user, or the user through an environment.</summary>
public record TeamMember(int UserId, int? EnvironmentId);

public record Team(int Id, string Name, TeamType Type, TeamMember[] Members);

/// <summary>A team of a user.</summary>
public record UserTeam(int UserId, Team Team);

/// <summary>Teams or their members changed.</summary>
public record TeamSaved;
