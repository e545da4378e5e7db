using UnityEngine;

// The car panel on the car-tag canvas, shown while a car lies on the table: tab buttons with one
// page each, a logo and a full-screen view. Lifting the car plays the quit countdown first.
public class CarTagMgr : MonoBehaviour {

	public static CarTagMgr me;
	public static bool isfullscreen;
	public Camera carTagCarmara;
	public CarTagBtn[] tagBtns;
	public GameObject[] pages;
	public CarLogo logo;
	public GameObject fullScreenView;
	public CarQuitAnimationEvent quitAnimation;
	[HideInInspector]
	public bool hasCarEffect;
	// True while the quit countdown plays.
	[HideInInspector]
	public bool carAnimationPlayed;
	[HideInInspector]
	public CarTagBtn carTagSelectBtn;

	public void ShowCarEffect()
	{
		// A car put back during the countdown keeps the panel.
		if (carAnimationPlayed)
		{
			carAnimationPlayed = false;
			quitAnimation.Stop();
		}
		if (hasCarEffect)
		{
			return;
		}
		me = this;
		hasCarEffect = true;
		OceanMainCamera._instace.PushCanves(OceanMainCamera.CanvasType.CarTagCanvas);
		for (int i = 0; i < tagBtns.Length; i++)
		{
			tagBtns[i].mgr = this;
			tagBtns[i].index = i;
			tagBtns[i].MovePos(1);
			tagBtns[i].PlayAnim();
		}
		logo.SetAlpahZero();
		logo.PlayAnim(0, 1f, 1);
		if (tagBtns.Length > 0)
		{
			tagBtns[0].ManualDown();
		}
	}

	public void RemoveCarEffect()
	{
		if (!hasCarEffect || carAnimationPlayed)
		{
			return;
		}
		if (quitAnimation)
		{
			carAnimationPlayed = true;
			quitAnimation.Play(HideCarEffect);
		}
		else
		{
			HideCarEffect();
		}
	}

	private void HideCarEffect()
	{
		ExitFullScreen();
		hasCarEffect = false;
		carAnimationPlayed = false;
		if (carTagSelectBtn)
		{
			carTagSelectBtn.Reset();
		}
		carTagSelectBtn = null;
		OceanMainCamera._instace.PopCanvas(OceanMainCamera.CanvasType.CarTagCanvas);
	}

	public void SetSelectBtn(CarTagBtn btn)
	{
		if (carTagSelectBtn)
		{
			carTagSelectBtn.Reset();
		}
		carTagSelectBtn = btn;
		for (int i = 0; i < pages.Length; i++)
		{
			pages[i].SetActive(i == btn.index);
		}
	}

	public void FullScreen()
	{
		isfullscreen = true;
		fullScreenView.SetActive(true);
	}

	public void ExitFullScreen()
	{
		isfullscreen = false;
		if (fullScreenView)
		{
			fullScreenView.SetActive(false);
		}
	}
}
