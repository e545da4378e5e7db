/*
 * Backs a settings panel page that shows and edits a table name, shows the machine's IPv4 address
 * and offers a quit action. On Start the name is read from the PlayerPrefs key "pq_table_name",
 * falling back to the DNS host name, and the IP label is filled by GetHostIP. When editing ends, a
 * changed name is saved under the same key and NetManager.me.SendTableFlag is called. QuitApp
 * stops coroutines on several managers and closes the network connection before Application.Quit.
 */
using UnityEngine;
using UnityEngine.UI;
using LordeTra.Phone;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;

public class GlobalSetting : SettingWidget
{

    private string path;

    public InputField _inputField;
    public Text tipIp;

    public override void OnLoad()
    {
        base.OnLoad();
        // The base load runs first, then the shared caption is set and the widget is classed as
        // General.
        GlobalSettingMgr.instance.captionText.text = "Global";

        widgetType = LeftClickSettingType.General;
    }

    public override void OnChange()
    {
        base.OnChange();
    }
    public void QuitApp()
    {
        // Boot.me is the only manager checked for null here; the others are used directly.
        if (Boot.me != null)
            Boot.me.StopAllCoroutines();
        OceanMainCamera._instace.StopAllCoroutines();
        HttpManager.me.StopAllCoroutines();
        InputManager._Instance.ReleaseByMan();
        NetManager.me.Close();

        Application.Quit();  
    }

    void Start()
    {
        string tableName = PlayerPrefs.GetString("pq_table_name");
        // An empty stored value counts as unset, so a first run with nothing saved shows the host
        // name.
        if (!string.IsNullOrEmpty(tableName))
        {
            _inputField.text = tableName;
        }
        else
        {
            Debug.Log("主机名： " + Dns.GetHostName());

            _inputField.text = Dns.GetHostName();
        }

        string mHostName = Dns.GetHostName();
        IPAddress[] ipArray = Dns.GetHostAddresses(mHostName);

        tipIp.text = GetHostIP();
        
    }

    private string GetHostIP()
    {
        var CurrentInterfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (var item in CurrentInterfaces)
        {
            var gateway = item.GetIPProperties().GatewayAddresses.FirstOrDefault();
            if (gateway != null && !gateway.Address.ToString().Equals("0.0.0.0"))
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    || item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return ip.Address.ToString();
                        }
                    }
                }
            }

        }

        return "127.0.0.1";
    }

    public void OnInputFieldEndEditor()
    {
        string tableName = _inputField.text;
        // Only a real change writes prefs and notifies the network. After a host-name fallback
        // nothing is stored yet, so the first edit-end saves and sends even with unchanged text.
        if (tableName != PlayerPrefs.GetString("pq_table_name"))
        {
            Debug.Log("table name : " + tableName);
            PlayerPrefs.SetString("pq_table_name", tableName);
            PlayerPrefs.Save();
            NetManager.me.SendTableFlag();
        }

    }

}
