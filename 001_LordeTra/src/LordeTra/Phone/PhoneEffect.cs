/*
 * Entry and exit hooks for a phone screen effect, plus its style.
 */
namespace LordeTra.Phone
{
    // 手机放上桌面时手机界面的效果
    public interface PhoneEffect
    {
        void Effect_Enter();
        void Effect_Exit();
    }

    public enum PhoneEffectStyle
    {
        L,
    }
}
