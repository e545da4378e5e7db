namespace LordeTra
{
    // 语言环境：LocalizationConfig.xml 中 value 为 "en" 的是 EN，其余为 CH
    public enum LocalizationType
    {
        CH,
        EN,
    }
}
