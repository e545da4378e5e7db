using UnityEngine;

namespace LordeTra.Phone
{
    /// <summary>
    /// The app's start: sets going what nothing else starts (texts, input, effects, dealing root,
    /// relay link) and pumps the phone subsystem every frame.
    /// </summary>
    public class Boot : MonoBehaviour
    {
        public static Boot me;

        public RippleEffect rippleEffect;
        public PhoneManager phoneManager;
        public QRCode QrCode;
        public Transform paiRoot;

        // The relay: the local one is always 127.0.0.1; ip, when set, is the remote one (needUpdateRemote).
        public string ip = "";
        public int port = 9988;

        void Awake()
        {
            me = this;
            SingletonClass<PQLocalizationMgr>._Instance.InitLocalization();
        }

        void Start()
        {
            InputManager._Instance.Init();
            PQNormalEffectMgr._Instance.Init();
            FaPaiMgr.me.SetPaiRoot(paiRoot, phoneManager);
            NetManager.me.InitNetwork(ip, port);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            NetManager.me.Update(dt);
            NetManager.me.ParseCommansByBoot();
            FaPaiMgr.me.Update(dt);
            rippleEffect.UpdateRipple(phoneManager);
            phoneManager.UpdatePhone(dt);
        }
    }
}
