/*
 * Merges a RenderTexture into a Texture2D pixel by pixel, keeping the more opaque pixel, and
 * clears a Texture2D to transparent black.
 */
using UnityEngine;

namespace com.selsatix.starter {
	public class TextureTools {
		public static void AppendToTexture(RenderTexture target ,Texture2D tex) {
			RenderTexture.active = target;
			// The texture's own pixels are saved before ReadPixels overwrites them.
			var oldArr = tex.GetPixels32();

			// 先读取目标Render 的数据
			tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
			var newArr = tex.GetPixels32();

			var len = oldArr.Length;
			for (var i = 0; i < len; i++) {
				// a,r,g ,b 各占不同bit ，所以alpha 大的就是显示的结果
				if (oldArr[i].a < newArr[i].a) {
					// With old alpha 128 and new alpha 255 the new pixel wins; equal alpha keeps
					// the old one.
					oldArr[i] = newArr[i];
				}
			}
			tex.SetPixels32(oldArr);
			tex.Apply(false);
		}

		public static void ClearTexture(Texture2D tex) {
			// A fresh Color32 array is all zeros, so every pixel is transparent black.
			Color32[] reset = new Color32[tex.width * tex.height];
			tex.SetPixels32(reset);
			tex.Apply(false);
		}
	}
}
