/// <summary>
/// Letter bag overrides that apply only when playing in one language.
/// </summary>
public class LetterDistributionOverrideForLanguage
{
	public string forLanguage;
	public LetterDistributionOverride[] overrides;
}
