/*
 * Holds an init flag and callbacks for a book view. The view registers handlers through
 * RegisterCallBack and ResgisterPdfCallback, other code fires them through HandleChangeBackGround,
 * OpenFileBrowser and ChangePdfVisible, and Reset clears them.
 */
using UnityEngine;
using LordeTra;
using System.Collections.Generic;
using System;

public class MegaBookMgr : LordeTra.SingletonClass<MegaBookMgr> {
	private bool init = false;
	private int numPages;
	public bool isFliping = false;
	private List<MegaBookPageParams> m_params;
	Action BtnCallback;
	Action OpenCallback;
	Action<bool> changePdfTipCallback;

	public bool isInit()
	{
		return init;
	}

	public void Init()
	{
		init = true;
	}

	public List<MegaBookPageParams> getParams()
	{
		return m_params;
	}

	public void Reset()
	{
		// After Reset, every trigger does nothing until handlers are registered again.
		init = false;
		if(m_params != null)
		{
			m_params.Clear();
			m_params = null;
		}
		if(BtnCallback != null)
		{
			BtnCallback = null;
		}
		if(OpenCallback != null)
		{
			OpenCallback =null;
		}
		if(changePdfTipCallback != null)
		{
			changePdfTipCallback = null;
		}
	}

	public void HandleChangeBackGround()
	{
		if(BtnCallback != null){
			BtnCallback();
		}
	}

	public void OpenFileBrowser()
	{
		if(OpenCallback != null){
			OpenCallback();
		}
	}

	public void RegisterCallBack(Action btn_callBack,Action openFileBrowswer)
	{
		BtnCallback = btn_callBack;
		OpenCallback = openFileBrowswer;
	}

	public void ResgisterPdfCallback(Action<bool> pdf_callback)
	{
		changePdfTipCallback = pdf_callback;
	}

	public void ChangePdfVisible(bool state)
	{
		if(changePdfTipCallback != null)
		{
			changePdfTipCallback(state);
		}
	}

}
