// Replacement for IP.QRCodeWrapper (the IP library's QR code plug-in): reads and writes QR codes with ZXing.Net.
using System;
using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace IP
{
	public static class QRCodeWrapper
	{
		// image rows go bottom-up as Texture2D pixels do; found(text, format) or notFound()
		public static void read(Action<string, string> found, Action notFound, Color32[] image, int width, int height, TextureFormat format)
		{
			byte[] luminance = new byte[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = image[(height - 1 - y) * width + x];
					luminance[y * width + x] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
				}
			}
			BinaryBitmap bitmap = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(luminance, width, height, RGBLuminanceSource.BitmapFormat.Gray8)));
			Dictionary<DecodeHintType, object> hints = new Dictionary<DecodeHintType, object>();
			hints[DecodeHintType.TRY_HARDER] = true;
			Result result = new QRCodeReader().decode(bitmap, hints);
			if (result != null)
			{
				if (found != null)
					found(result.Text, result.BarcodeFormat.ToString());
			}
			else if (notFound != null)
				notFound();
		}

		// callback gets the PNG bytes of a width x height QR code of text
		public static void write(Action<byte[]> callback, string text, int width, int height, int margin)
		{
			Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
			hints[EncodeHintType.MARGIN] = margin;
			hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
			BitMatrix matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, width, height, hints);
			Color32[] pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					byte v = matrix[x, y] ? (byte)0 : (byte)255;
					pixels[(height - 1 - y) * width + x] = new Color32(v, v, v, 255);
				}
			}
			Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
			tex.SetPixels32(pixels);
			tex.Apply();
			if (callback != null)
				callback(tex.EncodeToPNG());
		}
	}
}
