/// <summary>
/// Adds the passed number onto count for each dispatch event, with no filter, so OnDispatchMultiple
/// always returns true.
/// </summary>
public class MissionRequirementDispatchMulitple : MissionRequirement 
{
	public const string TYPE_STR = "dispatchMultiple";
	
	#region public methods
	public MissionRequirementDispatchMulitple(MissionRequirement.Attrs attrs)
		: base(attrs)
	{
	}

	public bool OnDispatchMultiple(int value)
	{
		count += value;

		return true;
	}
	#endregion
}
