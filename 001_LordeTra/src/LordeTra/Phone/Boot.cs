using UnityEngine;

namespace LordeTra.Phone
{
    public class Boot : MonoBehaviour
    {
        public static Boot me;

        public RippleEffect rippleEffect;
        public PhoneManager phoneManager;
        public QRCode QrCode;

        void Awake()
        {
            me = this;
        }
    }
}
