namespace Interfaces
{
    public enum DeviceProbeNames
    {
        USDA1,
        USDA2,
        USDA3,
        USDA4
    }
}
