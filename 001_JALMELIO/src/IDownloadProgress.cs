/// <summary>
/// A running download that can tell how far it has come, as a fraction from 0 to 1.
/// </summary>
public interface IDownloadProgress
{
    float progress { get; }
}
