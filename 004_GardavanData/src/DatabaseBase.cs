/*
 * Empty base type that Z1Database derives from and DeviceBase uploads return.
 */
namespace Gardavan.Data
{
    public abstract class DatabaseBase
    { }
}
