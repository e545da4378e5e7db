/*
 * A lazily created singleton, not a MonoBehaviour, that owns the socket connections. InitNetwork
 * starts a coroutine on Boot.me that polls the touch-table interface every 0.2 s until it yields a
 * serial number. From that number it derives tableId and the DPI and seeds the default image
 * folder. It then replaces any old sockets with a local one at index 0 and, when
 * HttpManager.me.needUpdateRemote is set, a remote one at index 1. The send methods choose sockets
 * by that index, and Update and ParseCommansByBoot forward to each socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace LordeTra.Phone
{
    public class NetManager {

        private static NetManager m_Me;
        public static NetManager me {
            get {
                if (m_Me == null) {
                    m_Me = new NetManager ();
                }
                return m_Me;
            }
        }

        private NetManager ()
        {
        }

        // 客户端socket队列
        public List<PQMLSocket> PqmlSockets;

        // 触摸框ID
        public int tableId = 11234568;

        /// <summary>
        /// 同步触摸结束事件
        /// </summary>
        public event HandlePaiTouchEnd pai_touch_end_event;
        public delegate void HandlePaiTouchEnd ();

        /// <summary>
        /// Relative to Environment.CurrentDirectory, and used as the source of the per-table image
        /// folder.
        /// </summary>
        private const string defualtContentDir = "/DefaultContent";

        /// <summary>
        /// Needs an outside caller each frame. Nothing happens until GetPlatFormInfo has built the
        /// socket list.
        /// </summary>
        public void Update (float dt)
        {
            if (PqmlSockets != null) {
                foreach (PQMLSocket s in this.PqmlSockets) {
                    s.Update (dt);
                }
            }
        }

        public void ParseCommansByBoot ()
        {
            if (PqmlSockets != null) {
                foreach (PQMLSocket s in this.PqmlSockets) {
                    s.ParseCommansByBoot ();
                }
            }
        }

        /// <summary>
        /// Always reports online.
        /// </summary>
        public bool isOnline {
            get {
                return true;
            }
        }

        /// <summary>
        /// 初始化网络
        /// isPlayerUpdateTable = true 如果能读取到配置里的设备序列号 则将配置文件修改，添加设备序列号
        /// 否则使用配置文件里默认的设备序列号
        /// </summary>
        public void InitNetwork (string ip, int port, Action action = null)
        {
            //先获取触摸框唯一ID
            Boot.me.StartCoroutine (GetPlatFormInfo (ip, port, action));
        }

        System.Collections.IEnumerator GetPlatFormInfo (string ip, int port, Action action = null)
        {
            yield return new WaitForEndOfFrame ();
            string tableSerialNum = null;
            DEVICE_PLATFORM_INFO devicePlatformInfo = new DEVICE_PLATFORM_INFO ();
            // The loop only exits on success or when play stops. In the second case tableSerialNum
            // stays null, so the block below is skipped and action is never called.
            while (Application.isPlaying) {
                if (InputManager._Instance.magictableInterface != null &&
                    InputManager._Instance.magictableInterface.GetPlatFormInfo (ref devicePlatformInfo)) {
                    tableSerialNum = devicePlatformInfo.SN;
                    Debug.Log ("完整触摸框序列号： " + tableSerialNum);
                    Debug.Log ("    长度： " + tableSerialNum.Length);
                    break;
                }
                yield return new WaitForSeconds (0.2f);
            }
            if (!string.IsNullOrEmpty (tableSerialNum)) {
                #region 通用底层接口存储
                // For example, SN "AB751234567" gives pqTableId 75 and fixedStr "11234567", which
                // becomes tableId 11234567. The serial must be at least four characters long with
                // digits at positions 2–3 and from 4 on, or int.Parse throws.
                int pqTableId = int.Parse (tableSerialNum.Substring (2, 2));
                string fixedStr = "1" + tableSerialNum.Substring (4);

                #region 调取底层接口获取机器dpi
                // Table 75 gets 58.744, and every other id, 55 included, gets 80.11.
                if (pqTableId == 75)
                {
                    PhoneStateValue.TableDPI = 58.744f;
                }
                else if(pqTableId == 55)
                {
                    PhoneStateValue.TableDPI = 80.11f;
                }
                else
                {
                    PhoneStateValue.TableDPI = 80.11f;
                }
                #endregion
                
                tableId = int.Parse (fixedStr);
                #region 设置默认的图片
                // Runs after tableId is set, because the destination folder name is built from it.
                SetDefaultFiles ();
                #endregion
                #endregion
                // Writes the stored id only when it has changed.
                if (PlayerPrefs.GetString ("pq_table_id") != tableId.ToString ()) {
                    PlayerPrefs.SetString ("pq_table_id", tableId.ToString ());
                    PlayerPrefs.Save ();
                }
                // Closes and clears any previous sockets so a repeated init doesn't keep the old
                // ones.
                Close ();
                PqmlSockets = new List<PQMLSocket> ();
                PQMLSocket pqmlSocket = new PQMLSocket ();
                pqmlSocket.isLocalServer = true;
                pqmlSocket.InitNetwork ("127.0.0.1", port);
                PqmlSockets.Add (pqmlSocket);

                if (HttpManager.me.needUpdateRemote)
                {
                    PQMLSocket pqmlSocket1 = new PQMLSocket();
                    pqmlSocket1.isLocalServer = false;
                    pqmlSocket1.InitNetwork(ip, port);
                    PqmlSockets.Add(pqmlSocket1);
                }
                if (action != null) action();
            }
        }

        /// <summary>
        /// 设置文件默认文件
        /// </summary>
        public void SetDefaultFiles (string newFiles = null, bool needSetDefaultFiles = false, Action call = null)
        {
            // The destination is nginx/html/img/<tableId>. If it doesn't exist, it is created and
            // filled from DefaultContent, and the method returns without looking at the other
            // arguments or calling call. Only top-level files are copied, because GetFiles doesn't
            // recurse.
            string sourcePath = Environment.CurrentDirectory + defualtContentDir;
            string destPath = Environment.CurrentDirectory + "/nginx/html/img/" + tableId;
            if (!Directory.Exists (destPath)) {
                Directory.CreateDirectory (destPath);
                var files = Directory.GetFiles (sourcePath);
                foreach (string file in files) {
                    string fileName = Path.GetFileName (file);
                    File.Copy (file, destPath + "/" + fileName, true);
                }
                return;
            }

            // newFiles is only tested for null and its content is never read. With null, the table
            // folder is emptied and refilled from DefaultContent. With any other value,
            // DefaultContent is emptied and refilled from the table folder.
            if (needSetDefaultFiles) {
                if (newFiles == null) {
                    //所给的文件夹，删除 然后所有的文件进行copy，使用路径名称就是文件原名
                    //所给文件夹下面文件删除
                    var files_source = Directory.GetFiles (destPath);
                    foreach (string file in files_source) {
                        File.Delete (file);
                    }
                    files_source = Directory.GetFiles (sourcePath);
                    foreach (string file in files_source) {
                        string fileName = Path.GetFileName (file);
                        File.Copy (file, destPath + "/" + fileName, true);
                    }
                } else {
                    //默认文件夹删除,然后进行copy
                    //其余文件夹删除
                    var files_dest = Directory.GetFiles (sourcePath);
                    foreach (string file in files_dest) {
                        File.Delete (file);
                    }
                    files_dest = Directory.GetFiles (destPath);
                    foreach (string file in files_dest) {
                        string fileName = Path.GetFileName (file);
                        File.Copy (file, sourcePath + "/" + fileName, true);
                    }
                }
                //锁定对应的按钮
                if (call != null) call ();
            }
        }

        // 关闭socektio
        public void Close ()
        {
            // Keeps the list object but empties it.
            if (PqmlSockets != null) {
                foreach (var socket in PqmlSockets) {
                    socket.Close ();
                }
                PqmlSockets.Clear ();
            }
        }

        /// <summary>
        /// 发送广播视频状态
        /// </summary>
        public void BrocastVideoState (JsonData jsonData)
        {
            // Index 0 is the local socket. Index 1 exists only if needUpdateRemote was true when
            // GetPlatFormInfo built the list.
            if (PqmlSockets == null) return;
            PqmlSockets[0].BrocastVideoState (jsonData);
            if (HttpManager.me.needUpdateRemote)
            {
                PqmlSockets[1].BrocastVideoState(jsonData);
            }
        }
        /// <summary>
        /// 发送触摸框标志
        /// </summary>
        public void SendTableFlag ()
        {
            if (PqmlSockets == null) return;
            foreach (var socket in PqmlSockets) {
                socket.SendTableFlag ();
            }
        }

        /// <summary>
        /// 通过服务器转发到用户请求
        /// </summary>
        public void SendToClientByNet (JsonData data, int phoneId)
        {
            if (PqmlSockets == null) {
                return;
            }

            // -999 goes to every connection. Otherwise an id above 5000 goes to the remote socket
            // and any other id to the local one; for example, 6001 uses index 1 and both 42 and
            // 5000 use index 0.
            if (phoneId != -999)
            {
                var index = phoneId > 5000 ? 1 : 0;
                PqmlSockets[index].SendToClientByNet (data, phoneId);
            } else
            {
                PqmlSockets[0].SendToClientByNet (data, phoneId);
                if (HttpManager.me.needUpdateRemote)
                {
                    PqmlSockets[1].SendToClientByNet(data, phoneId);
                }
            }
            
        }

        /// <summary>
        /// 发送数据到远端服务器
        /// </summary>
        /// <param name="data"></param>
        public void Send2RemoteServer(JsonData data)
        {
            // Requires GetPlatFormInfo to have created the remote socket at index 1.
            if (HttpManager.me.needUpdateRemote)
            {
                PqmlSockets[1].Send(data);
            }
               
        }

        /// <summary>
        /// 同步发送
        /// </summary>
        /// <param name="data"></param>
        /// <param name="phoneId"></param>
        public void SynSendToClientByNet (JsonData data, int phoneId)
        {
            if (PqmlSockets == null)
            {
                return;
            }
            // Only local phones get synchronous sends. Ids above 5000 are ignored.
            var index = phoneId > 5000 ? 1 : 0;
            if (index == 0)
            {
                PqmlSockets[index].SynSendToClientByNet(data, phoneId);
            }
            
        }

        public void SynSendToClientByNet(JsonData data)
        {
            if (PqmlSockets == null)
            {
                return;
            }
            PqmlSockets[0].SynSendToClientByNet(data);
        }

        /// <summary>
        /// Each name becomes the JSON key in SendMsg.
        /// </summary>
        public enum MsgType
        {
            MSG_ERROR_LOAD_CONFIG,
        }

        // 诊断消息，和桌子标志一样发到每个连接：{"MSG_ERROR_LOAD_CONFIG":"..."}
        public void SendMsg (MsgType type, string message)
        {
            if (PqmlSockets == null) return;
            JsonData json = new JsonData ();
            json[type.ToString ()] = message;
            foreach (var socket in PqmlSockets) {
                socket.Send (json);
            }
        }
    }
}
