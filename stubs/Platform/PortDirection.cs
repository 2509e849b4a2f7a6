// Stand-in for the platform's port direction, which can't be had here.
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// The direction of a port that a correction profile is for.
    /// </summary>
    public enum PortDirection
    {
        pdOutput,
        pdInput,
        pdBoth
    }
}
