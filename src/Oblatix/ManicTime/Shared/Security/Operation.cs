namespace Oblatix.ManicTime.Shared.Security;

public enum Operation
{
	ConfigureClients,
	DatabaseMerge,
	EditLicence,
	LeaveTypesDelete,
	LeaveTypesEdit,
	ManageScreenshots,
	ModifyTimeline,
	OtherPersonsLeavesEditAsAdmin
}
