using DG.Tweening;
using LordeTra;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 点击Item面板，的动画控制
/// </summary>
public class CarClickItemTween:MonoBehaviour
{
	
}
