/*
 * Each time it is shown, the window writes the coin count from UserPrefs.Coin into its TxtCoin
 * label, with the number enlarged by a rich-text size tag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    // 领取麦粒窗口
    public class CoinWindow : WindowController
    {
        private Text _txtCoin;

        public static CoinWindow Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            InitWindow(true);

            _txtCoin = transform.Find("TxtCoin").GetComponent<Text>();
        }

        protected override void ShowAction()
        {
            base.ShowAction();
            _txtCoin.text = string.Format("当前 <size=60>{0}</size> 个麦粒", UserPrefs.Coin);
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
