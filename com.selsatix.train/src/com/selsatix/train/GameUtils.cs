/*
 * Static helpers for the app. They produce millisecond Unix timestamps, switch the screen
 * orientation, gate features behind a stored login, resample a texture to a new size and write
 * text to a file. They also send the client-message report once, repeating it until the server
 * accepts it.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace com.selsatix.train
{
	public class GameUtils
	{
		//当前时间戳 毫秒
		public static long TimeStamp()
		{
			// Converted to UTC before the Unix epoch's ticks are subtracted. A tick is 100 ns, so
			// dividing by TicksPerMillisecond gives whole milliseconds.
			DateTime dt = DateTime.Now;
			dt = dt.ToUniversalTime();
			return (dt.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
		}

		//当前时间戳 毫秒
		public static long TimeStamp(DateTime dateTime)
		{
			// The ticks are used as given, with no UTC conversion, so a local DateTime gives a
			// value shifted by its zone offset.
			return (dateTime.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
		}

		#region 屏幕翻转相关


		public static void ChangeScreenOrientation(bool isPortrait)
		{
			Screen.orientation = isPortrait ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
			Public.ChangeScreenOrientation(isPortrait);
		}


		#endregion

		#region 登录

		public static bool VerifyLogin()
		{
			if (UserPrefs.HasUser())
			{
				return true;
			}

			// Without a stored user this shows a dialog and returns false at once; the login scene
			// loads only if the dialog is confirmed.
			Public.Instance.ShowWindow("登录", "使用此功能请登录麦田账号！",
				(bool b) =>
				{
					if (b)
					{
						LoadingController.LoadAsync(SceneType.Login);
					}
				}, true, null, "登  录");
			return false;
		}

		#endregion

		#region 图片

		public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
		{
			Texture2D texture = new Texture2D(targetWidth, targetHeight, source.format, false);

			// Samples are taken at normalized coordinates j/targetWidth and i/targetHeight. For
			// example, a target width of 4 reads u = 0, 0.25, 0.5, 0.75 from the source.
			float incX = 1.0f / targetWidth;
			float incY = 1.0f / targetHeight;

			for (int i = 0; i < texture.height; ++i)
			{
				for (int j = 0; j < texture.width; ++j)
				{
					Color newColor = source.GetPixelBilinear(incX * j, incY * i);
					texture.SetPixel(j, i, newColor);
				}
			}

			texture.Apply();

			return texture;
		}

		#endregion

		#region 其他

		public static void CreateTxt(string content, string path = @"C:\Users\devuser\Desktop\output.txt")
		{
			//创建一个文件写入的流
			FileStream fs = new FileStream(path, FileMode.Create);

			//创建一个写入的东西
			StreamWriter sw = new StreamWriter(fs);

			sw.Write(content);

			//将数据同步到磁盘中
			sw.Flush();
			//关闭文件的写入
			sw.Close();
			//将资源释放掉
			fs.Close();
		}

		#endregion


		//接收客户端消息
		public static void ReceiveClientMessage(MonoBehaviour monoBehaviour)
		{
			if (!UserPrefs.IsReceiveClientMessage)
			{
				HttpUtils.ReceiveClientMessage(monoBehaviour, (err, response) =>
				{
					// The flag is set only on result 1 with no error. A network failure passes a
					// null response, and any other result also leaves the flag false, so the next
					// call tries again.
					if (response != null && Externs.IsEmpty(err) && response.result == 1)
					{
						UserPrefs.IsReceiveClientMessage = true;
					}
				});
			}
		}
	}
}
