/*
 * Gives random points and screen positions based on the main camera and the screen size, through
 * one instance created on first access.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// 不在使用
/// </summary>
public class CameraViewManager
{
    static CameraViewManager _me;
    float _screenWidth;
    float _screenHeight;
    float _randomValue = 10f;
	 
    Vector2 _viewPortSize = Vector2.zero;
	 
    private Rect m_screenRect = new Rect(0f, 0f, Screen.width, Screen.height);

    CameraViewManager()
    {
       
    }
	
    public static CameraViewManager _Instance
    {
        get
        {
            if (_me == null)
            {
                _me = new CameraViewManager();
            }
            return _me;
        }
        
    }

    public float _RandomValue
    {
        get
        {
            return _randomValue;
        }
        set { _randomValue = value; }
    }
    
    public Vector3 GetRandomPosInView(int yDistance)
    {
        Vector3 result = new Vector3(0,yDistance,0);
        if(! Camera.main)
        {
            Debug.LogError("设置当前场景的主摄像机"+SceneManager.GetActiveScene().name);
            return result;
        }
        float far = Camera.main.farClipPlane;
        float height = Camera.main.transform.position.y;
      // The half-extents scale the padded screen size by camera height over the far plane. With a
      // 1920 by 1080 screen, padding 10, height 50 and far 1000, x falls within ±48.25 and z
      // within ±27.25.
      _screenWidth = Screen.width +_RandomValue;   
      _screenHeight = Screen.height + _RandomValue;
      // The size is kept in the field, so GetViewPos returns zero until this method has run with a
      // main camera.
      _viewPortSize = new Vector2(_screenWidth/2 * height/far,_screenHeight/2*height/far);
      result.x = Random.Range(-_viewPortSize.x, _viewPortSize.x);
      result.z = Random.Range(-_viewPortSize.y, _viewPortSize.y);
      return result; 
    }

    /// <summary>
    /// 返回视锥体左下角的3d坐标
    /// </summary>
    /// <param name="yDistance"></param>
    /// <returns></returns>
    public Vector3 GetViewPortLeftPos(int yDistance,bool needMinus= true)
    {
        // Converts a screen point 5 pixels past the bottom-left corner, at depth yDistance from
        // the main camera.
        return Camera.main.ScreenToWorldPoint(new Vector3(-5, -5, yDistance));
    }


    public Vector2 GetRangdomValueInView()
    {
        // The integer Random.Range excludes its maximum, so x runs from 0 to Screen.width minus 1.
        int x = Random.Range(0, Screen.width);
        int y = Random.Range(0, Screen.height);

        return new Vector2(x,y);
    }
    
    public Vector2 GetViewPos()
    {
        return _viewPortSize;
    }
}
