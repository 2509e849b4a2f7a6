// Stand-in for the platform's correction profile, which can't be had here.
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// The correction profile of a port and direction.
    /// </summary>
    public class ProfileData
    {
        public ProfileData(PathCorrectionData pathCorrectionData)
        {
            PathCorrectionData = pathCorrectionData;
        }

        public PathCorrectionData PathCorrectionData { get; }
    }
}
