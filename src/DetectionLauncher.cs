/// <summary>
/// Forces a .NET version scan through the shared VersionDetector instance.
/// </summary>
public class DetectionLauncher
{
  public void Run()
  {
    VersionDetector.Start(true);
  }
}
