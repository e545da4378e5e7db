using UnityEngine;
/// <summary>
/// 配置底部面板的按钮资源
/// </summary>
[CreateAssetMenu(fileName = "BottomIconsAsset",menuName ="创建底部按钮资源",order =0)]
public class BottomIconsAsset : ScriptableObject
{
    /// <summary>
    /// 资源底部按钮集合
    /// </summary>
    public string[] allBottomIcons;
}
