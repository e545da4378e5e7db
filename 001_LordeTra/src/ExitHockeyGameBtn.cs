/*
 * Shows an exit prompt for the hockey game. Yes hides it and closes the game, and No only hides
 * it. showExitNum is static, so it counts each time the prompt appears across all instances.
 */
using UnityEngine;

public class ExitHockeyGameBtn : MonoBehaviour {
    public RectTransform tip;

    /// <summary>
    /// 冰球游戏退出提示显示次数
    /// </summary>
    public static int showExitNum;
   
	// Use this for initialization
	void Start () {
        tip.gameObject.SetActive(false);
	}
    public void OnExitBtnClick()
    {
        if (tip&&!tip.gameObject.activeSelf)
        {
            tip.gameObject.SetActive(true);
            ++showExitNum;
        }
    }
    public void OnYesBtnClick()
    {
        if (tip && tip.gameObject.activeSelf)
        {

            tip.gameObject.SetActive(false);
        }
        // Runs even when the prompt was not showing.
        ResourceMgr._Instance.HideHockey();
    }
    public void OnNoBtnClick()
    {
        if (tip && tip.gameObject.activeSelf)
        {
            tip.gameObject.SetActive(false);
        }
    }
 


}
