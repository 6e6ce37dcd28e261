/// <summary>
/// Data that LiveUpdate can replace with a downloaded package.
/// </summary>
public interface ILiveUpdateable
{
	void UpdateFrom(byte[] bytes);
}
