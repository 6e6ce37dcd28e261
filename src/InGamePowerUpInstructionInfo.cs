using System;

/// <summary>
/// Payload of ShowHelpForPowerUp: the help text key and, for a confirm step, what confirming runs.
/// </summary>
public class InGamePowerUpInstructionInfo
{
	public Action confirmAction;
	public string helpKey;
}
