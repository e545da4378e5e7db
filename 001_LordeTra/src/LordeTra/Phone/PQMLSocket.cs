/*
 * Keeps a TCP connection to a table server, turns incoming framed JSON into per-sender command
 * queues, and applies those commands to phone state on Unity's main thread. InitNetwork resets all
 * buffers and starts a thread whose BeginConnect callback, EndConnect, loops reading a 6-byte
 * header and a UTF-8 body. Each parsed body is stored in commands, keyed by the id from its
 * header. Update must be called every frame: it retries the connection every few seconds while
 * offline and sends the table identity once after each connect. ParseCommansByBoot drains the
 * queues under the same lock the reader uses, and the Send methods wrap JSON in envelopes and
 * write it with a pqend suffix.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using UnityEngine;
using LitJson;
using LordeTra;
using System.Collections.Generic;

using System.Globalization;
using System.IO.Compression;

namespace LordeTra.Phone
{
    public class PQMLSocket
    {
        class State
        {
            public CultureInfo Result { get; set; }
        }
        /// <summary>
        /// socket 连接
        /// </summary>
        private TcpClient tcpClient;

        /// <summary>
        /// 是否启动本机服务器
        /// </summary>
        public bool isLocalServer = false;

        /// <summary>
        /// 数据缓冲区
        /// </summary>
        private byte[] recievedCacheBuffer;

        /// <summary>
        /// 接受数据缓冲区长度 1024
        /// </summary>
        private int maxCacheLength = 1024;
        /// <summary>
        /// 接受数据缓冲区下标
        /// </summary>
        private int curCacheIndex = 0;

        /// <summary>
        /// 当前解析指令的初始位置
        /// </summary>
        private int parseCommandStart = 0;

        /// <summary>
        /// 当前缓冲区中的原始数据长度
        /// </summary>
        private int lastCacheSize = 0;

        /// <summary>
        /// 当前缓冲区中已经解析的长度
        /// </summary>
        private int lastCacheLength = 0;


        /// <summary>
        /// socket 服务器链接
        /// </summary>
        private string m_ip;
        /// <summary>
        /// socket 服务器端口
        /// </summary>
        private int m_port;

        /// <summary>
        /// 最大解析字符串
        /// </summary>
        StringBuilder recievedBuffer = null;
        /// <summary>
        /// Created fresh in InitNetwork and reused for every body on that connection.
        /// </summary>
        Decoder bodyDecoder = null;
        int totalLength = 0;
        /// <summary>
        /// The header layout as read in EndConnect: bytes 0-1 hold the command id and bytes 4-5 the
        /// body length, while bytes 2-3 are not read.
        /// </summary>
        const int headerSize = 6;
        byte[] headerBuffer = null;

        /// <summary>
        /// 网络连接线程
        /// </summary>
        private Thread connect_t;

        /// <summary>
        /// TCP协议中指令解析完成
        /// </summary>
        private Dictionary<int, Queue<JsonData>> commands;

        /// <summary>
        /// TCP 协议中 指令缓存解析完成
        /// </summary>
        private CachedCommand cachedcommands;
        /// <summary>
        /// A single slot for the latest deferred FaPai_Android_Info and the sender id it came with.
        /// A newer deferred message overwrites it, and setting info to null marks the slot empty.
        /// </summary>
        class CachedCommand
        {
            public int phoneId;
            public FaPai_Android_Info info;
            public CachedCommand(int _phoneId, FaPai_Android_Info _Info)
            {
                phoneId = _phoneId;
                info = _Info;
            }
        }


        /// <summary>
        /// 是否正在连接
        /// </summary>
        private bool isConnecting = false;
        /// <summary>
        /// socket 是否初始化
        /// </summary>
        public bool isInited
        {
            // This is true once InitNetwork has created the client, even before the connection
            // completes. isOnline is the check for a live connection.
            get { return tcpClient != null && tcpClient.Client != null; }
        }


        /// <summary>
        /// 初始化网络连接
        /// </summary>
        public void InitNetwork(string ip = "", int port = 0,Action initcallback=null)
        {
            // Any previous client is closed before it is replaced, so reinitialising drops a
            // connection that is still open.
            if (tcpClient != null && tcpClient.Client != null)
            {
                tcpClient.Close();
            }
            tcpClient = new TcpClient();
            // Only IPv4 is used, so m_ip must parse as an IPv4 address in Connect_T.
            tcpClient.Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

           
 
            // A local server always uses the loopback address and ignores the ip argument.
            // Otherwise the default address depends on HttpManager.me.isForeign.
            if (isLocalServer)
            {
                m_ip = "127.0.0.1";
            }
            else
            {
                if (!HttpManager.me.isForeign)
                {
                    //国内地址
                    m_ip = "203.0.113.10"; 
                }
                else
                {
                    //国外地址
                    m_ip = "203.0.113.20";
                }
                
            }
            if (!isLocalServer && !string.IsNullOrEmpty(ip)) m_ip = ip; // 调用方给了地址时，远端服务器使用它
            // The port is used exactly as given; there is no fallback port.
            m_port = port;
            time = 0;
            // All receive state and queued commands are recreated, so commands not yet drained by
            // ParseCommansByBoot are discarded on every reconnect.
            recievedCacheBuffer = new byte[maxCacheLength];
            curCacheIndex = 0;
            recievedBuffer = new StringBuilder();
            bodyDecoder = Encoding.UTF8.GetDecoder();
            commands = new Dictionary<int, Queue<JsonData>>();
            // -999 matches the default PhoneStateValue.phoneId. With info null, the slot counts as
            // empty.
            cachedcommands = new CachedCommand(-999, null);
            headerBuffer = new byte[headerSize];
            if (initcallback != null)
            {
                // The callback runs on the caller's thread, before the connect attempt starts.
                initcallback();
            }
            Connect();
        }

        private void Connect()
        {
            if (connect_t != null && connect_t.ThreadState != ThreadState.Aborted)
            {
                connect_t.Abort();
                connect_t = null;
            }
            connect_t = new Thread(Connect_T);
            connect_t.Start();

        }

        /// <summary>
        /// Reuses the current address and port. For a remote server m_ip is passed back as ip, so
        /// InitNetwork keeps it. Exceptions are only logged, so Update keeps retrying.
        /// </summary>
        private void ReConnect()
        {
            try
            {
                //重新连接服务器
                InitNetwork(m_ip, m_port);
            }
            catch (Exception e)
            {
                Debug.Log("连接异常： "+e.Message);
            }
        }

        //联系服务器
        private void Connect_T()
        {
            try
            {
                //串行方式 
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(m_ip), m_port);
                // Clearing sendFlag here makes Update send the table identity again once this
                // connection succeeds.
                sendFlag = false;
                // isConnecting stays true until EndConnect runs, which stops Update from starting
                // another attempt in between.
                isConnecting = true;
                // BeginConnect returns at once. EndConnect later runs on a worker thread and
                // becomes the receive loop for the lifetime of the connection.
                tcpClient.Client.BeginConnect(endPoint, new AsyncCallback(EndConnect), tcpClient.Client);
           
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(string.Format("接收异常：:{0}\n{1}", string.Empty, e.Message));
                UnityEngine.Debug.LogError(string.Format("接收异常：:{0}\n{1}", string.Empty, e.StackTrace));
             
            }

        }


        private void EndConnect(IAsyncResult ar)
        {
            try
            {
                isConnecting = false;
                if (ar == null)
                {
                    return;
                }
                Socket client = ar.AsyncState as Socket;
                if (client == null)
                {
                    return;
                }
                // This throws if the connection failed. The exception is rethrown below, so the
                // loop is never entered.
                client.EndConnect(ar);
                // Each iteration reads one frame. The loop blocks inside Receive and ends only
                // when isOnline turns false or a read throws.
                while (isOnline)
                {
                    Array.Clear(headerBuffer, 0, headerSize);
                    // Clearing the header and text buffers keeps data from the previous frame out
                    // of this one.
                    recievedBuffer.Remove(0, recievedBuffer.Length);
                    ushort headId;
                    ushort length;
                    int left = headerSize;
                    // ParseHeader returns the bytes still missing, so this repeats until all 6
                    // header bytes have arrived, even when TCP delivers them in pieces.
                    while (ParseHeader(client, headerSize, ref left) != 0)
                    {
                        continue;
                    }
                    // BitConverter reads in the machine's byte order. On a little-endian machine,
                    // header bytes 07 00 00 00 0A 00 give headId 7 and a 10-byte body.
                    headId = BitConverter.ToUInt16(headerBuffer, 0);
                    length = BitConverter.ToUInt16(headerBuffer, 4);
                    int left2 = length;
                    // A zero length skips the body read and leaves recievedBuffer empty, so no
                    // command is produced for that frame.
                    while (length > 0 && ParseBody(client, length, ref left2) != 0)
                    {
                        continue;
                    }
                    if (recievedBuffer.Length > 0)
                    {
                        //发送指令
                        ParseJsonCommand(headId, recievedBuffer.ToString());
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
           
        }

        /// <summary>
        /// Receives into headerBuffer at offset total - left, so each partial read continues where
        /// the last one stopped. With 6 bytes needed and 4 received, left becomes 2 and the next
        /// read writes bytes 4 and 5.
        /// </summary>
        private int ParseHeader(Socket client, int total,ref int left)
        {
            int recievedLength = client.Receive(headerBuffer, total - left, left, SocketFlags.None);
            if (recievedLength == 0) throw new SocketException((int)SocketError.ConnectionReset); // 服务器关闭了连接
            left -= recievedLength;
            return left;
        }

        
        /// <summary>
        /// Reads at most the remaining body bytes into a fresh array, decodes them and appends the
        /// text to recievedBuffer. It returns the bytes still missing, which drives the loop in
        /// EndConnect.
        /// </summary>
        private int ParseBody(Socket client, int total, ref int left)
        {
                byte[] tmp = new byte[left];

                int recievedLength = client.Receive(tmp, 0, left, SocketFlags.None);
                if (recievedLength == 0) throw new SocketException((int)SocketError.ConnectionReset); // 服务器关闭了连接
                char[] chars = new char[bodyDecoder.GetCharCount(tmp, 0, recievedLength)];
                bodyDecoder.GetChars(tmp, 0, recievedLength, chars, 0); // 分段到达的多字节字符留到下一段再解码
                string bodyStr = new string(chars);
                Debug.Log(String.Format("<color=yellow><size=20>{0}</size></color>", bodyStr));
                recievedBuffer.Append(bodyStr);
                left -= recievedLength;
                return left;
             
        }

        /// <summary>
        /// Runs on the receive thread. Frames that arrive while FrameStateMgr reports a scene other
        /// than the main one are dropped rather than queued. Otherwise the JSON is parsed and
        /// appended to the queue for headId, which is created on first use. A body that is not
        /// valid JSON throws here, which ends the receive loop in EndConnect.
        /// </summary>
        private void ParseJsonCommand(int headId,string str)
        {
            
            if (SingletonClass<FrameStateMgr>._Instance.IsMainOceanScene)
            {
                JsonData jsonData = JsonMapper.ToObject<JsonData>(str);
                //★存储转化好的JsonData
                lock (commands)
                {
                    if (!commands.ContainsKey(headId))
                    {
                        commands.Add(headId, new Queue<JsonData>());
                    }
                    commands[headId].Enqueue(jsonData);
                }
            }
        }


        #region Send

        /// <summary>
        /// 向指定手机 发送数据
        /// </summary>
        /// <param name="sendToId"></param>
        public void SendToClientByNet(JsonData jsonData, int sendToId)
        {
            // The envelope is table, holding sendToId and message. The id selects the target
            // phone, and the message is the caller's JSON unchanged.
            JsonData json2 = new JsonData();
            json2["sendToId"] = sendToId;
            json2["message"] = jsonData;
            JsonData jd = new JsonData();
            jd["table"] = json2;
            Send(jd);
        }
        /// <summary>
        /// 同步所有在线手机特定数据
        /// </summary>
        public void SynSendToClientByNet(JsonData jsonData)
        {
            // Sends a separate message for each registered phone state. Each one wraps the JSON
            // under imagesyn and is addressed to that entry's phoneId.
            foreach (var item in PhoneStateValue.PhoneStateValues)
            {
                JsonData  json1=new JsonData();
                json1["imagesyn"] = jsonData;
                JsonData json2 = new JsonData();
                json2["sendToId"] = item.Value.phoneId;
                json2["message"] = json1;
                JsonData jd = new JsonData();
                jd["table"] = json2;
                Send(jd);
            }
        }

        /// <summary>
        /// 同步所有在线手机特定数据
        /// </summary>
        public void SynSendToClientByNet(JsonData jsonData,int phoneId)
        {
            // Uses the same envelope as the loop above, but for one phone only.
            JsonData json1 = new JsonData();
            json1["imagesyn"] = jsonData;
            JsonData json2 = new JsonData();
            json2["sendToId"] = phoneId;
            json2["message"] = json1;
            JsonData jd = new JsonData();
            jd["table"] = json2;
            Send(jd);
        }
        /// <summary>
        /// 同步所有在线手机特定数据
        /// </summary>
        public void BrocastVideoState(JsonData jsonData)
        {
            // Wrapped only under table_brocast, with no target id.
            JsonData json1 = new JsonData();
            json1["table_brocast"] = jsonData;
            Send(json1);
        }
        /// <summary>
        /// 消息发送
        /// </summary>
        /// <param name="jsonData"></param>
        public void Send(JsonData jsonData)
        {
            // Messages sent while offline are dropped, not queued.
            if (!isOnline)
            {
                return;
            }
            SendStr(jsonData.ToJson());
        }

        private void SendStr(string str)
        {
            // The literal pqend follows the JSON text on the wire, so every message ends with it.
            // The bytes are sent synchronously on the calling thread.
            str += "pqend";
            byte[] tmp = System.Text.Encoding.UTF8.GetBytes(str);
            if (isOnline)
            {
                tcpClient.Client.Send(tmp);
            }
        }

        #endregion



        bool m_IsOnline
        {
            get
            {
                if (!isInited)
                {
                    return false;
                }
                // Poll with 1000 microseconds reports the socket readable when data is waiting or
                // the peer has closed. Readable with nothing Available is therefore taken as
                // closed, and Connected being false also counts as offline. Each isOnline check
                // can block for up to 1 ms.
                return !((tcpClient.Client.Poll(1000, SelectMode.SelectRead) && (tcpClient.Client.Available == 0)) || !tcpClient.Client.Connected);
            }
        }

        /// <summary>
        /// socket 是否已经链接
        /// </summary>
        public bool isOnline
        {
            get { return m_IsOnline; }
        }

        /// <summary>
        /// 计算时间
        /// </summary>
        private float time;
        /// <summary>
        /// 发送标志
        /// </summary>
        private bool sendFlag = false;

        /// <summary>
        /// 连接检测时间间隔
        /// </summary>
        private float timeInternal = 4;
        /// <summary>
        /// 模拟更新
        /// </summary>
        public void Update(float dt)
        {
            // While offline, time accumulates, and a reconnect is attempted once it exceeds
            // timeInternal (4 seconds) with no attempt pending. At 60 frames a second that is
            // roughly every 240 frames.
            if (!isOnline)
            {
                time += dt;
                if (time > timeInternal)
                {
                    time = 0;
                    if (!isConnecting)
                    {
                        UnityEngine.Debug.Log("尝试连接服务器 :     "+m_ip);
                        ReConnect();
                    }
                }
            }
            else
            {
                // sendFlag makes the identity go out once per connection, on the first Update that
                // sees the socket online.
                if (!sendFlag)
                {
                    UnityEngine.Debug.Log("连接服务器成功，发送桌子序列号： " + NetManager.me.tableId+ "  ip:  "+  m_ip);
                    sendFlag = true;
                   
                    SendTableFlag();
                    //发送桌子序列号
                    if (!isLocalServer&&HttpManager.me.needUpdateRemote)
                    {
                        //专家通知消息回传
                        Boot.me.QrCode.StartGenReleaseCode();
                    }
                }
            }
            
        }

        

        #region 库存指令
        /// <summary>
        /// 解析指令信息
        /// </summary>
        public void ParseCommansByBoot()
        {
            // Order matters: queued network commands are applied first, so a deferred
            // FaPai_Android_Info stored during this pass can be checked in the same call. Both
            // steps use Unity Time and the scene managers, so this must be called from the main
            // thread.
            ParseCommandsInMain();
            ParseCachedCommands();
        }
        //解析派发指令信息
        private void ParseCachedCommands()
        {
            // The slot is emptied when its touch id is no longer registered, or once it has been
            // processed. It is kept and retried on later calls while no more than 2 seconds have
            // passed since that phone state's checkingTime.
            if (cachedcommands.info != null)
            {
                FaPai_Android_Info info = cachedcommands.info;
                if (!PhoneStateValue.PhoneStateValues.ContainsKey(info.touchid))
                {
                    cachedcommands.info = null;
                    return;
                }
                PhoneStateValue phoneState = PhoneStateValue.PhoneStateValues[info.touchid];
                if (Time.realtimeSinceStartup - phoneState.checkingTime <= 2f)
                {
                    return;
                }
                // Binding happens only while the touch is still in TTP_Phone_Up. Otherwise the
                // deferred info is discarded without any change.
                if (PhoneStateValue.PhoneStateValues.ContainsKey(info.touchid) && PhoneStateValue.PhoneStateValues[info.touchid].showEffect == PhoneStateValue.Command.TTP_Phone_Up)
                {
                    UnityEngine.Debug.LogError("touchid " + info.touchid + "    修改了videostate    phoneid" + cachedcommands.phoneId);
                    phoneState.phoneId = cachedcommands.phoneId;
                    // Sizes arrive as strings and are parsed with the invariant culture, so "5.8"
                    // becomes 5.8 whatever the machine's locale.
                    phoneState.image_width_inch = float.Parse(info.image_width_inch, CultureInfo.InvariantCulture);
                    phoneState.image_height_inch = float.Parse(info.image_height_inch, CultureInfo.InvariantCulture);
                    phoneState.screen_width_inch = float.Parse(info.screen_width_inch, CultureInfo.InvariantCulture);
                    phoneState.screen_height_inch = float.Parse(info.screen_height_inch, CultureInfo.InvariantCulture);
                    phoneState.IMEI = info.imei;
                    phoneState.loadPicState = PhoneStateValue.LoadPictureState.Start;
                    phoneState.showEffect = (PhoneStateValue.Command)info.videostatus;
                    // The picture list request completes later through phoneState.GetPicList,
                    // which moves loadPicState from Start to End.
                    HttpManager.me.GetPicList(cachedcommands.phoneId, NetManager.me.tableId.ToString(), phoneState.IMEI, phoneState.GetPicList);
                    if (info.platform !=0/*不是google sdk*/)
                    {
                        JsonData showuiData = new JsonData();
                        showuiData["showui"] = string.Empty;
                        NetManager.me.SendToClientByNet(showuiData, cachedcommands.phoneId);
                    }
                }
                cachedcommands.info = null;
            }
        }

        //解析交互相关指令
        private void ParseCommandsInMain()
        {
            // The lock is held for the whole drain, so the receive thread waits in
            // ParseJsonCommand until every queue is empty or the method returns.
            lock (commands)
            {
                foreach (var item in commands)
                {
                    while (item.Value.Count > 0)
                    {
                        JsonData command = item.Value.Dequeue();
                        PhoneStateValue phoneStateVal;
                        // A sender id already bound to a phone state gets the card commands below.
                        // Each handled command continues straight to the next one.
                        if (PhoneStateValue.HasPhoneId(item.Key, out phoneStateVal))
                        {
                            //发牌信息
                            if (command.ContainsKey("fapai_horizontalMove"))
                            {
                                // These numeric fields arrive as strings and are rewritten as
                                // doubles before JsonMapper maps the object, so "0.5" becomes 0.5.
                                // A value that is not a JSON string fails the cast.
                                command["fapai_horizontalMove"]["horizontalMove"] = (double)(float.Parse((string)command["fapai_horizontalMove"]["horizontalMove"], CultureInfo.InvariantCulture));
                                command["fapai_horizontalMove"]["offset"] = (double)(float.Parse((string)command["fapai_horizontalMove"]["offset"], CultureInfo.InvariantCulture));
                                FaPai_Internal_L info = JsonMapper.ToObject<FaPai_Internal_L>(command["fapai_horizontalMove"].ToJson());
                                info.phonestate = phoneStateVal;
                                FaPaiMgr.me.SetData(info);
                                // FaPaiMgr.me.Update runs immediately after each command, so every
                                // message is applied before the next is dequeued.
                                FaPaiMgr.me.Update(Time.deltaTime);
                                continue;
                            }
                            else if (command.ContainsKey("P2T_SynImage"))
                            {
                                P2T_SynImage info = JsonMapper.ToObject<P2T_SynImage>(command["P2T_SynImage"].ToJson());
                                FaPaiMgr.me.P2T_SynImages(info);
                                FaPaiMgr.me.Update(Time.deltaTime);
                                continue;
                            }

                            else if (command.ContainsKey("fapai"))
                            {
                                command["fapai"]["offset"] = (double)(float.Parse((string)command["fapai"]["offset"], CultureInfo.InvariantCulture));
                                command["fapai"]["x_dir"] = (double)(float.Parse((string)command["fapai"]["x_dir"], CultureInfo.InvariantCulture));
                                command["fapai"]["y_dir"] = (double)(float.Parse((string)command["fapai"]["y_dir"], CultureInfo.InvariantCulture));
                                FaPaiData info = JsonMapper.ToObject<FaPaiData>(command["fapai"].ToJson());
                                info.phonestate = phoneStateVal;
                                FaPaiMgr.me.SetData(info);
                                FaPaiMgr.me.Update(Time.deltaTime);
                                continue;
                            }

                        }
                        else if (command.ContainsKey("FaPai_Android_Info"))
                        {
                            // Reached only for a sender id not yet bound to any phone state; this
                            // message is what binds it.
                            FaPai_Android_Info info = JsonMapper.ToObject<FaPai_Android_Info>(command["FaPai_Android_Info"].ToJson());
                            //判断服务器是否接受当前TouchId指令
                            
                            int touchId = info.touchid;
                            
                            // An unknown touch id ends the whole method, not just this command.
                            // This message is already dequeued and is dropped, and later commands
                            // wait in their queues for the next call.
                            if (!PhoneStateValue.PhoneStateValues.ContainsKey(touchId)){
                                return;
                            }
                           
                            // Platform values of 4 and above are deferred to ParseCachedCommands,
                            // which waits for the 2-second checkingTime gap. Lower values are
                            // bound right away and clear any deferred info.
                            if (info.platform >= 4)
                            {

                                // The sender id is stored with the info so ParseCachedCommands can
                                // bind that same sender later.
                                cachedcommands.phoneId = item.Key;
                                cachedcommands.info = info;
                                continue;
                            }
                            else
                            {
                                if (cachedcommands.info != null)
                                {
                                    cachedcommands.info = null;
                                }
                                phoneStateVal = PhoneStateValue.PhoneStateValues[touchId];
                                if (PhoneStateValue.PhoneStateValues.ContainsKey(info.touchid) && PhoneStateValue.PhoneStateValues[info.touchid].showEffect == PhoneStateValue.Command.TTP_Phone_Up)
                                {
                                    UnityEngine.Debug.LogError("touchid " + info.touchid + "    修改了videostate    phoneid" + item.Key);

                                    phoneStateVal.phoneId = item.Key;
                                    phoneStateVal.image_width_inch = float.Parse(info.image_width_inch, CultureInfo.InvariantCulture);
                                    phoneStateVal.image_height_inch = float.Parse(info.image_height_inch, CultureInfo.InvariantCulture);
                                    phoneStateVal.screen_width_inch = float.Parse(info.screen_width_inch, CultureInfo.InvariantCulture);
                                    phoneStateVal.screen_height_inch = float.Parse(info.screen_height_inch, CultureInfo.InvariantCulture);
                                    phoneStateVal.IMEI = info.imei;
                                    phoneStateVal.loadPicState = PhoneStateValue.LoadPictureState.Start;
                                    phoneStateVal.showEffect = (PhoneStateValue.Command)info.videostatus;
                                    HttpManager.me.GetPicList(item.Key, NetManager.me.tableId.ToString(), phoneStateVal.IMEI, phoneStateVal.GetPicList);

                                    // Platform 0 gets no showui message; any other value asks the
                                    // phone to show its UI.
                                    if (info.platform != 0/*不是google sdk*/)
                                    {
                                        JsonData showuiData = new JsonData();
                                        showuiData["showui"] = string.Empty;
                                        NetManager.me.SendToClientByNet(showuiData, item.Key);
                                    }
                                    continue;
                                }
                            }
                        }

                        // These checks are reached by commands that matched nothing above. That
                        // includes bound senders without a card key, unbound senders without
                        // FaPai_Android_Info, and low-platform infos whose touch was not in
                        // TTP_Phone_Up.
                        if (command.ContainsKey("fapai_end"))
                        {
                            
                            // fapai_end only records the sender id on FaPaiMgr; the manager's
                            // Update then acts on it right away.
                            FaPaiMgr.me.pai_touch_move_end = item.Key;
                            FaPaiMgr.me.Update(Time.deltaTime);
                        }
                        else if (command.ContainsKey("reset"))
                        {
                            // The event is the sender id and the reset value joined by "|", so
                            // sender 12 with reset "a" gives "12|a". The value must be a JSON
                            // string for the cast to succeed.
                            FaPaiMgr.me.reset_image_event = item.Key + "|" + (string)command["reset"];
                            FaPaiMgr.me.Update(Time.deltaTime);
                        }
                        else if (command.ContainsKey("screenshot"))
                        {
                            // The screenshot upload runs through HttpManager, and UploadCallBack
                            // only logs its message.
                            HttpManager.me.StartScreenShot(UploadCallBack);
                        }
                        // This is checked independently of the chain above, so a single command
                        // can trigger both. It always sends a reset with the value force, for
                        // example "12|force".
                        if (command.ContainsKey("msg"))
                        {
                            FaPaiMgr.me.reset_image_event = item.Key + "|" + "force";
                            FaPaiMgr.me.Update(Time.deltaTime);
                        }

                    }
                }
            }
        }

        private void UploadCallBack(bool statu,string msg)
        {
            UnityEngine.Debug.Log("上传结束： "+msg);
        }


        /// <summary>
        /// Sent once per connection from Update. The name comes from the pq_table_name player
        /// preference, falling back to the machine's host name when that is unset or empty.
        /// </summary>
        public void SendTableFlag()
        {
            JsonData json = new JsonData();
            json["tableid"] = NetManager.me.tableId;
            string t_name=PlayerPrefs.GetString("pq_table_name");
            if (!string.IsNullOrEmpty(t_name))
            {
                json["tablename"] = t_name;
            }
            else
            {
                json["tablename"] = System.Net.Dns.GetHostName(); ;
            }
            
            Send(json);
        }

        #endregion


        /// <summary>
        /// 关闭网络连接
        /// </summary>
        public void Close()
        {
            // Closing only happens once InitNetwork has created a client.
            if (isInited)
            {
                tcpClient.Close();
            }
        }

    }
}
