using System;
using System.IO;
using LordeTra;

// The flow images live in one folder per set under LordeTraExt/FlowImage.
public class FlowImageMgr : SingletonClass<FlowImageMgr> {

	public int GetFlowImageDirNum()
	{
		string path = Environment.CurrentDirectory + "/LordeTraExt/FlowImage";
		return Directory.Exists(path) ? Directory.GetDirectories(path).Length : 0;
	}
}
