/*
 * Supplies the start configuration for a lesson run. A caller can hand one to Start, which stores
 * it and loads the scene named Starter. Otherwise the config property builds one on first read
 * from the launch parameters of IPlatform.Instance. When no classId is passed, it falls back to
 * editor preferences or the app identifier and picks a lessons folder for the platform.
 * StartConfig itself is only a bag of settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace com.selsatix.starter {
	public class Starter {

		private static StartConfig _config;

		public static StartConfig config {
			get {
				if (_config == null) {
					ReadConfig();
				}
				return _config;
			}
		}

		public static void Start(StartConfig cfg) {
			_config = cfg;

			SceneManager.LoadScene("Starter");
		}

		private static void ReadConfig() {
			_config = new StartConfig();

			var platform = IPlatform.Instance;

			var classId = platform.GetStartParam("classId");
			_config.isMX20 = platform.isMX20();
			if (String.IsNullOrWhiteSpace(classId)) {
				if (Application.isEditor) {
					// EditorPrefs is reached through reflection, so no compile-time reference to
					// the UnityEditor assembly is needed; the stored Run_ClassID string becomes
					// classId.
					var get = Type.GetType("UnityEditor.EditorPrefs, UnityEditor").GetMethod("GetString", new Type[] { typeof(string) });
					_config.classId = get.Invoke(null, new object[] { "Run_ClassID" }).ToString();
					_config.pathRoot = GetPathRoot();
				} else {
					// 移动平台 使用包名最后一节作为 classId
					var clsArr = Application.identifier.Split(new string[] { "." }, System.StringSplitOptions.None);
					// For an identifier a.b.lesson1 this gives lesson1; an identifier ending in a
					// dot yields an empty last segment, which falls back to productName.
					_config.classId = clsArr[clsArr.Length - 1];
					if (String.IsNullOrEmpty(_config.classId)) {
						_config.classId = Application.productName;
					}

					// Android reads lessons from persistentDataPath and sets needCopy, while other
					// players read them straight from streamingAssetsPath.
					if (Application.platform == RuntimePlatform.Android) {
						_config.pathRoot = Application.persistentDataPath + "/lessons";
						_config.needCopy = true;
					} else {
						_config.pathRoot = Application.streamingAssetsPath + "/lessons";
					}
				}

				_config.needCommon = _config.classId != "mypets";
				// 开发环境运行全部开启debugtrace
				_config.isDebug = true;
				return;
			} else {
				_config.classId = classId;
				// needCommon stays true unless the parameter is exactly "false", whereas isDebug
				// is true only for exactly "true".
				_config.needCommon = platform.GetStartParam("needCommon") != "false";
				_config.pathRoot = platform.GetStartParam("pathRoot");
				if (String.IsNullOrEmpty(_config.pathRoot)) {
					_config.pathRoot = Application.streamingAssetsPath + "/lessons";
				}
				_config.userId = platform.GetStartParam("userId");
				_config.isDebug = platform.GetStartParam("isDebug") == "true";
				return;
			}
		}

		/// <summary>
		/// The editor folders are relative, so they resolve against the process's current working
		/// directory.
		/// </summary>
		private static string GetPathRoot() {
			switch (Application.platform) {
				case RuntimePlatform.WindowsEditor:
					return new System.IO.DirectoryInfo("Build/Win").FullName;
				case RuntimePlatform.OSXEditor:
					return new System.IO.DirectoryInfo("Build/Mac").FullName;
				case RuntimePlatform.LinuxEditor:
					return new System.IO.DirectoryInfo("Build/Linux").FullName;
				default:
					return Application.persistentDataPath + "/lessons";
			}
		}
	}

	/// <summary>
	/// ReadConfig never sets isFromU3d, onReturn or others, and sets userId only when classId came
	/// from the launch parameters.
	/// </summary>
	public class StartConfig {
		// ClassID
		public string classId;
		public string pathRoot;
		public bool needCommon = true;
		public readonly Dictionary<string, string> others = new Dictionary<string, string>(10);
		public string userId;
		public bool isDebug;
		public bool isFromU3d;

		public bool isMX20;
		public Action onReturn;
		public bool needCopy;
	}

}
