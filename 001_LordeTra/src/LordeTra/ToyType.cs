/*
 * Enum with one member, OeParkV3, which is also its default value 0.
 */
namespace LordeTra
{
    // 安卓插件版本要执行的项目
    public enum ToyType
    {
        OeParkV3,
    }
}
