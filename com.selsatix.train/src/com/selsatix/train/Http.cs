/*
 * The Data classes mirror the backend's JSON replies, and each extends Response, which carries the
 * shared result code and description. HttpUtils sends the requests. Each endpoint method clears
 * the shared TempData dictionary, adds its own fields and the common identity fields from
 * AppendCommonData, then passes the dictionary to Post or Get. Those build a UnityWebRequest
 * against the Release or Debug base address chosen by Mode. They then run RequestCoroutine on the
 * caller's MonoBehaviour, which can show a wait popup, parses the reply and reports through an
 * (error, response) callback. Because TempData is one static dictionary, each request is built
 * from it before the endpoint method returns and the next call clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace com.selsatix.train
{
	namespace Data {
	#region 数据类

	#region 相同结果

	/// <summary>
	/// Base of every reply. RequestCoroutine parses each body as this type first and re-parses it
	/// into the specific subclass only when result is 1.
	/// </summary>
	[Serializable]
	public class Response
	{
		/// <summary>
		/// 状态码(1:成功；-1:用户异常；-99:系统异常)
		/// </summary>
		public int result;

		/// <summary>
		/// 提示
		/// </summary>
		public string description;
	}

	#endregion

	#region 登录

	[Serializable]
	public class LoginResponse : Response
	{
		/// <summary>
		/// 用户ID
		/// </summary>
		public string uid;

		/// <summary>
		/// 手机号
		/// </summary>
		public string phone;

		/// <summary>
		/// 授权token
		/// </summary>
		public string token;

		/// <summary>
		/// 表示用户是否存在账户，0：不存在1：存在
		/// </summary>
		public int isReg;
	}

	#endregion

	#region 获取用户的详细信息

	[Serializable]
	public class UserInfoResponse : Response
	{
		/// <summary>
		/// 用户ID
		/// </summary>
		public string uid;

		/// <summary>
		/// 授权token
		/// </summary>
		public string token;

		/// <summary>
		/// 昵称
		/// </summary>
		public string nickName;

		/// <summary>
		/// 性别
		/// </summary>
		public string sex;

		/// <summary>
		/// 生日
		/// </summary>
		public string birthday;

		/// <summary>
		/// 手机号
		/// </summary>
		public string phone;

		/// <summary>
		/// 剩余学习时长
		/// </summary>
		public int remainStudyTimes;

		/// <summary>
		/// 待学习的等级
		/// </summary>
		public string levelday;

		/// <summary>
		/// 待学习的课程id
		/// </summary>
		public int classid;

		/// <summary>
		/// 待学习的课程名称，非必须
		/// </summary>
		public string cardName;

		/// <summary>
		/// 卡是否过期1：是 0：否
		/// </summary>
		public string isExpired;

		/// <summary>
		/// 到期时间
		/// </summary>
		public string expireDate;

		/// <summary>
		/// 录音数
		/// </summary>
		public int recordNum;

		/// <summary>
		/// 唱歌数
		/// </summary>
		public int singNum;

		/// <summary>
		/// 课程数
		/// </summary>
		public int classNum;
	}

	#endregion

	#region 等级类别信息

	[Serializable]
	public class LevelInfoResponse : Response
	{
		public Level[] list;

		[Serializable]
		public class Level
		{
			public string id;
			public string parent;
			public string level;
			public int levelNum; //数值，level的排序
			public long attain;
			public int exchangeType;
			public int eType;

			public int picType; // 领取奖品时,奖品类型 7:金币 8:麦苗 9:道具 10:实物
			public string picTypeName; // 任务名称
			public int bookKey; // 领取奖品时/解锁颜色时,返回给后台的字段, 可以是金币, 道具, 颜色名  .......
			public int exchangeGoodType;
			public int gainStarNum;
			public int isReceive; // 任务状态, -1,礼物/1,3颗星/2,5颗星/100,领取了星星
			public int field; // is_show，1 表示显示

			public int isUnlock; // 颜色解锁, 0表示未解锁可以领取, 1表示已解锁
		}
	}

	#endregion

	#region 阶段课程

	[Serializable]
	public class AppClassInfoResponse : Response
	{
		public Level level;

		[Serializable]
		public class Level
		{
			public int id;
			public int typeId;
			public int levelNum;
			public string attain;
			/// <summary>
			/// LessonManager shows these entries one per DayGo, setting each day's levelNum and
			/// week before drawing it.
			/// </summary>
			public Day[] dayList;
		}

		[Serializable]
		public class Day
		{
			public int id;
			public int pid;
			public string level;
			public int levelNum;

			/// <summary>
			/// 课程在本周数组里的下标idx,如周一的课程下标为1，周日的为7
			/// </summary>
			public int idx;

			public AppClassInfo appClassInfo;

			public int wildClassCount; // 外教课程数量
			public int chClassCount; // 中教课程数量
			public string name; // 课程名称

			public int allCount; // 课程总数, 外教课 + 3课程 (只有第一天用到)
			public string productType; // 产品类型, "0":外教为主 "1":中教为主

			public int week; // 3.0中, 可以忽略
		}

		[Serializable]
		public class AppClassInfo
		{
			public int id;
			public int classId;
			public string apid;
			public string day;
			public string week;
			public string idx;
			public string status;
			public int bpPeaCnt;
			public int dayPea; // 进度, > 0
			public string ufoPic;
			public string name;
			public string type; // 0 外教课; 1 中教课; 2礼物课(无进度)
			public int planType; // 课程阶段类型, 0 普通, 1 复习课, 2测试课(可有)
			public int courseLength;
		}
	}

	#endregion

	#region 用户详细信息

	[Serializable]
	public class UserPeaNumResponse : Response
	{
		/// <summary>
		/// 用户麦苗数
		/// </summary>
		public int pea;

		/// <summary>
		/// 用户名
		/// </summary>
		public string uname;

		/// <summary>
		/// 角色
		/// </summary>
		public string role;

		/// <summary>
		/// 手机号
		/// </summary>
		public string phone;

		/// <summary>
		/// 头像
		/// </summary>
		public string headUrl;
	}

	#endregion
	
	#region 根据段信息获取知识点

	[Serializable]
	public class FindAllByLevelResponse : Response
	{
		public List<StructureInfo> list; // 外教课结构信息列表;

		[Serializable]
		public class StructureInfo
		{
			public long id; //外教课结构ID;
			public int parentId; //外教课结构父ID;
			public int classId; //课程表ID;
			public string name; //名称(如：PreVocab等);
			public string codeName; //英文缩写(如：rs0、l1等);
			public int type; //类型(如:ck、zz、ysy、jx等);
			public int sort; //序号;
			public int level; //结构等级（如：1级、2级）
		}
	}

	#endregion

	#region 获取课程进度

	[Serializable]
	public class ClassProgressResponse : Response
	{
		public ChProcess ch;
		public ClsProcess cls;

		[Serializable]
		public class ChProcess
		{
			public int userId;
			public int chId;
			public int newFinishAmounts; // 已学知识点(外教课)的数量
			public int finishStatus;
			public int newGoldAmount;
			public int newPeaAmount;
			public string newMedalAmount;
			public string firFrame;
			public string secFrame;
			public string thirFrame;
			public int amid6;
			public int newFinPeaAmounts;
			public int newPracticeFinished; // 已学知识点(中教课)的数量
			public int countNum;
		}

		[Serializable]
		public class ClsProcess
		{
			public int userId;
			public int courseId;
			public int appClzId;
			public int finishStatus;
			public string lastJoinTime;
			public int continueLearning;
			public int forceFinish;
			public int flagAmounts;
			public int peaReward;
			public int goldReward;
			public int practiceStatus;
			public int finishedPracticeAmounts;
			public int baby_pause_type;

			/// <summary>
			/// Holds only when flagAmounts is 0 and finishStatus is exactly 200; flagAmounts 1 with
			/// status 200 gives false.
			/// </summary>
			public bool IsFirstFinish => flagAmounts == 0 && finishStatus == 200;

			/// <summary>
			/// Holds only when flagAmounts is positive and finishStatus is 0. It can never be true
			/// together with IsFirstFinish, because the two need different finishStatus values.
			/// </summary>
			public bool IsJumpClass => flagAmounts > 0 && finishStatus == 0;
		}
	}

	#endregion
	
	#region 检查更新
	
	[Serializable]
	public class CheckVersionResponse : Response
	{
		/// <summary>
		/// 是否有新版本;false:没有;true:有
		/// </summary>
		public bool isNewVersion;

		/// <summary>
		/// 强制更新;0:不强制更新;1:强制更新
		/// </summary>
		public int forceUpdate;

		/// <summary>
		/// 最新的版本;如1.0.0
		/// </summary>
		public string newVersion;

		/// <summary>
		/// Apk大小
		/// </summary>
		public string apkSize;

		/// <summary>
		/// md5
		/// </summary>
		public string md5;

		/// <summary>
		/// 下载地址
		/// </summary>
		public string url;

		/// <summary>
		/// 已忽略更新
		/// </summary>
		public int isIgnore;
	}
	
	#endregion
	
	#region 检查模式

	[Serializable]
	public class CheckModelResponse : Response
	{
		/// <summary>
		/// 关闭支付;0:不关闭;1:关闭
		/// </summary>
		public int payClose;

		/// <summary>
		/// 关闭社交入口;1:关闭
		/// </summary>
		public int ydyrClosed;

		/// <summary>
		/// 低版本关闭支付;1:关闭
		/// </summary>
		public int lowversionPayClose;

		/// <summary>
		/// 关闭进入账户
		/// </summary>
		public int closeEnterAccount;

		/// <summary>
		/// 关闭软件升级; 1:关闭
		/// </summary>
		public int closeSoftButton;

		/// <summary>
		/// 隐藏评价上传;1:隐藏
		/// </summary>
		public int evaluateShow;

		/// <summary>
		/// 低电量模式
		/// </summary>
		public int lowElectricityMode;
	}

	#endregion

	#region 获取模板类别为UserAgreement的模板数据

	[Serializable]
	public class UserAgreementResponse : Response
	{
		public UserAgreement[] list;

		[Serializable]
		public class UserAgreement
		{
			public int id;

			/// <summary>
			/// 模板类别
			/// </summary>
			public string templateType;

			/// <summary>
			/// 标题
			/// </summary>
			public string title;

			/// <summary>
			/// 辅助内容
			/// </summary>
			public string content;
		}
	}

	#endregion

	#region 上传课程的学习状态
	
	[Serializable]
	public class UploadCourseStatusResponse : Response
	{
		/// <summary>
		/// 已完成课程的数量;完成通知服务器传过来的数量+1
		/// </summary>
		public int finishCnt;

		/// <summary>
		/// 完成课程返回
		/// </summary>
		public int flag_up;

		/// <summary>
		/// 返回阶段课程学习状态
		/// </summary>
		public Result res; 
		
		[Serializable]
		public class Result
		{
			/// <summary>
			/// 阶段id，外教课用id，小熊课用appClzId
			/// </summary>
			public int apid;

			/// <summary>
			/// 课程阶段类型:普通, >0 复习课，<0 测试课
			/// </summary>
			public int planType;

			/// <summary>
			/// 课程状态：0 未开始；100 新课进行中；200 练习进行中；300 复习课；400复习课练习
			/// </summary>
			public int status;
		}
	}

	#endregion
	
	#region 支付:礼物类型

	[Serializable]
	public class PaymentsResponse : Response
	{
		public PaymentsPrice[] list;

		[Serializable]
		public class PaymentsPrice
		{
			public long id;
			public string title; // 名称，赠送课时
			public string content;
			public int goodsId; // 商品id
			public float price; // 推荐价格
			public int defaultPrice; // 默认价格
			public float defaultScore; // 积分抵扣金额
			public float subAmount; //优惠子表金额
			public int validDate; //优惠有效期,天数
			public float vipDiscount; // 会员抵扣金额
			public int validDateVip; // 会员优惠有效期,天数
			public int routeType; // 0 充球充气,1课程降级
			public int type; // 3:google支付 5:微信支付 1:支付宝
			public bool isVip; // false:非会员;true:会员
			public bool isDiscount; // false:没有;true:有
			public bool isScore; //false:没有可抵扣积分; true:有
			public bool isSpecial; // false:普通商品显示; true:特价商品显示
			public bool isLimit; // false:限时;true:长期劵
		}
	}

	#endregion

	#region 支付:获取支付信息
	
	[Serializable]
	public class PayResponse : Response
	{
		/// <summary>
		/// 支付渠道
		/// </summary>
		public int channel;

		/// <summary>
		/// 订单Id
		/// </summary>
		public string orderId;

		/// <summary>
		/// 支付总价
		/// </summary>
		public float amount;

		/// <summary>
		/// 活动Type
		/// </summary>
		public int actType;

		/// <summary>
		/// 数据,此数据是通过json格式的字符串,这个字符串要传递给对应渠道的sdk,然后才能调起支付窗口
		/// </summary>
		public string charge;

		/// <summary>
		/// 收款方
		/// </summary>
		public string receiver;
	}

	#endregion
	
	#endregion
	}
	
	/// <summary>
	/// Every public endpoint here follows the same steps: clear TempData, add its own fields, call
	/// AppendCommonData, then call Post or Get with a caller-supplied MonoBehaviour that runs the
	/// coroutine. Whether a field is added before or after AppendCommonData decides which value
	/// wins on a shared key.
	/// </summary>
	public static class HttpUtils
	{
		private const string ReleaseHead = "https://cloud.learning-app.example:7776/";
		private const string DebugHead = "http://test.learning-app.example:7777/";
		/// <summary>
		/// In seconds; assigned to UnityWebRequest.timeout on every request built in this class.
		/// </summary>
		private const int Timeout = 30; //request 超时时间
		/// <summary>
		/// Shared parameter buffer for all endpoints. DataToString logs whatever it holds at the
		/// time of the call.
		/// </summary>
		private static readonly Dictionary<string, string> TempData = new Dictionary<string, string>(10);

		/// <summary>
		/// Stays 1 until SetModeByNative runs. Besides choosing UrlHead, any value other than 0
		/// turns on the request and reply logging.
		/// </summary>
		public static int Mode { get; private set; } = 1; // 模式,0:Release; 1:Debug

		/// <summary>
		/// 获得请求基本地址
		/// </summary>
		private static string UrlHead => Mode == 0 ? ReleaseHead : DebugHead;

		/// <summary>
		/// 软件模式(Release,Debug).
		/// 0:Release; 1:debug;
		/// </summary>
		public static void SetModeByNative()
		{
			// Only the exact string "Release" selects 0. "Debug" and any other value, including
			// null, which goes to the default case, give 1.
			string mode = PlatformMethod.Instance.NativeMode();
			switch (mode)
			{
				case "Release":
					Mode = 0;
					break;
				case "Debug":
					Mode = 1;
					break;
				default:
					Mode = 1;
					break;
			}

			string modeStr = Mode == 0 ? "正式服" : "测试服";
			Debug.Log($"当前模式为>>>{mode}-{modeStr}<<<");
		}

		#region 基础请求方法

		public static Coroutine Post<T>(this MonoBehaviour mono, string action, Dictionary<string, string> data,
			Action<string, T> callback, bool wait = false, string waitInfo = null) where T : Response, new()
		{
			// An action beginning with "http" is used as a complete URL; otherwise it is appended
			// to UrlHead.
			string url = action.StartsWith("http") ? action : UrlHead + action;
			// The log prints TempData rather than the data argument; every endpoint in this class
			// passes TempData, so the two match.
			if (Mode != 0) Debug.Log($">>请求{url}:\r\n{DataToString()}");
			// The form body is encoded from data here, before the coroutine starts, so a later
			// TempData.Clear does not change this request.
			UnityWebRequest request = UnityWebRequest.Post(url, data);
			request.timeout = Timeout;
			return mono.StartCoroutine(RequestCoroutine(request, callback, wait, waitInfo));
		}

		public static Coroutine Get<T>(this MonoBehaviour mono, string action, Dictionary<string, string> data,
			Action<string, T> callback, bool wait = false, string waitInfo = null) where T : Response, new()
		{
			string url = action.StartsWith("http") ? action : UrlHead + action;
			// Builds the query: the first key gets "?" and each later key "&". Values are escaped
			// with EscapeDataString and null values are sent empty, so typeId=3 and uid=null give
			// ?typeId=3&uid= in enumeration order. Keys are not escaped.
			StringBuilder paramBuilder = new StringBuilder();
			foreach (string key in data.Keys)
			{
				paramBuilder.Append(paramBuilder.Length == 0 ? "?" : "&");
				paramBuilder.AppendFormat("{0}={1}", key, Uri.EscapeDataString(data[key] ?? ""));
			}

			// Only the base URL goes through EscapeUriString, before the already escaped query is
			// appended, so parameter values are not escaped twice.
			url = Uri.EscapeUriString(url);
			url += paramBuilder.ToString();
			// The query is cut off here because DataToString prints the parameters separately,
			// with the token values masked.
			if (Mode != 0) Debug.Log($">>请求{url.Split('?')[0]}:\r\n{DataToString()}");
			UnityWebRequest request = UnityWebRequest.Get(url);
			request.timeout = Timeout;
			return mono.StartCoroutine(RequestCoroutine(request, callback, wait, waitInfo));
		}

		public static Coroutine UploadFile(MonoBehaviour mono, string filePath,
			Action<string, FileUploadResponse> callback, bool wait = false, string waitInfo = null)
		{
			WWWForm form = new WWWForm();
			// The whole file is read into memory synchronously. A missing file throws here, before
			// any request or wait popup exists.
			byte[] uploadBytes = File.ReadAllBytes(filePath);
			// Sent as the multipart field fileField under the file's own name.
			form.AddBinaryData("fileField", uploadBytes, Path.GetFileName(filePath));

			string url = UrlHead + "common/anon/file/fileUpload";

			if (Mode != 0) Debug.Log($">>请求{url}:\r\n{DataToString()}");
			UnityWebRequest request = UnityWebRequest.Post(url, form);
			request.timeout = Timeout;
			return mono.StartCoroutine(RequestCoroutine(request, callback, wait, waitInfo));
		}

		/// <summary>
		/// Reports each outcome through callback(error, response). On result 1 it passes a null
		/// error and the parsed T. On an HTTP or network failure it passes a connectivity message
		/// with default(T), which is null. On any other code it passes the server's description
		/// with an empty new T(), and when the body cannot be parsed it passes a fixed message with
		/// new T(). For result -1 the callback is not called; the stored user is deleted and a
		/// logout dialog is shown instead.
		/// </summary>
		private static IEnumerator RequestCoroutine<T>(UnityWebRequest request, Action<string, T> callback, bool wait,
			string waitInfo = null) where T : Response, new()
		{
			if (wait)
			{
				// An empty waitInfo falls back to the generic connecting message.
				if (Externs.IsEmpty(waitInfo))
				{
					Public.Instance.ShowWait("网络连接中, 请稍后...");
				}
				else
				{
					Public.Instance.ShowWait(waitInfo);
				}
			}

			yield return request.SendWebRequest();

			if (wait)
			{
				// The popup is hidden before any callback runs.
				Public.Instance.HideWait();
			}

			if (request.isHttpError || request.isNetworkError)
			{
				// The message depends on reachability at that moment: with no network at all the
				// user is told to turn it on, otherwise the signal is called weak. HTTP status
				// errors also land in this branch.
				callback(Application.internetReachability == NetworkReachability.NotReachable
					? "网络还没有连接哦~ 请在设置里打开网络"
					: "网络信号太弱了~", default(T));
			}
			else
			{
				string text = request.downloadHandler.text;
				if (Mode != 0) Debug.Log($"<<返回:{request.url}\r\n{text}");
				try
				{
					// Reading only the base Response first means a failure reply never has to
					// match the fields of T.
					Response response = JsonMapper.ToObject<Response>(text);
					if (response.result == 1)
					{
						T t = JsonMapper.ToObject<T>(text);
						callback(null, t);
					}
					else if (response.result == -1)
					{
						UserPrefs.DeleteUser();
						// The confirm handler ignores the button value and always forces a logout.
						Public.Instance.ShowWindow("账号异常", "账号被登出，请重新登录~", confirm => { UserPrefs.ForcedLogout(); },
							false, null, "确  定");
					}
					else
					{
						callback(response.description, new T());
					}
				}
				catch (Exception e)
				{
					callback("服务器解析错误！", new T());
				}
			}

			// Reached after the callback has returned in whichever branch ran.
			request.Dispose();
		}

		/// <summary>
		/// Formats TempData as key:value lines for the debug logs, printing *** in place of the
		/// token and accessToken values.
		/// </summary>
		private static string DataToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> valuePair in TempData)
			{
				string value = valuePair.Key == "token" || valuePair.Key == "accessToken" ? "***" : valuePair.Value;
				sb.Append(valuePair.Key).Append(":").Append(value).Append("\r\n");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Every platform other than Android, including the editor and desktop, reports "ios".
		/// </summary>
		private static string DeviceType()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
					return "ios";
				case RuntimePlatform.Android:
					return "android";
			}

			return "ios";
		}

		private static string _appChannel;

		public static string AppChannel()
		{
			// Cached only once non-empty, so an empty channel id makes the native call run again
			// on the next use.
			if (!Externs.IsEmpty(_appChannel))
			{
				return _appChannel;
			}

			_appChannel = PlatformMethod.Instance.GetChannelId();
			return _appChannel;
		}

		private static string _pkgName;

		public static string PkgName()
		{
			// Cached after the first non-empty Application.identifier.
			if (!Externs.IsEmpty(_pkgName))
			{
				return _pkgName;
			}

			_pkgName = Application.identifier;
			return _pkgName;
		}

		private static string _version;

		public static string Version()
		{
			if (!Externs.IsEmpty(_version))
			{
				return _version;
			}

			// Keeps only the last dot-separated segment, so "1.2.35" gives "35". The result is
			// cached once it is non-empty.
			string[] s = Application.version.Split(new[] {"."}, StringSplitOptions.None);
			_version = s[s.Length - 1];
			return _version;
		}

		private static string _deviceCode;

		private static string DeviceCode()
		{
			// Unlike the other caches this checks for null, so an empty string from the native
			// call is kept and never fetched again.
			if (_deviceCode != null)
			{
				return _deviceCode;
			}

			_deviceCode = PlatformMethod.Instance.DeviceCode();
			return _deviceCode;
		}

		/// <summary>
		/// Writes the user id, token and app and device identity into TempData, with the app fields
		/// under two key spellings each (versions and client_version, for example). It overwrites
		/// these keys, so an endpoint that needs its own value for one of them must set it
		/// afterwards.
		/// </summary>
		private static void AppendCommonData()
		{
			TempData["uid"] = UserPrefs.UserId;
			TempData["token"] = UserPrefs.Token;
			TempData["deviceImei"] = SystemInfo.deviceUniqueIdentifier;
			TempData["appNames"] = PkgName();
			TempData["versions"] = Version();
			TempData["deviceTypes"] = DeviceType();
			TempData["channels"] = AppChannel();

			TempData["app_pkg_name"] = PkgName();
			TempData["client_version"] = Version();
			TempData["deviceType"] = DeviceType();
			TempData["app_channel"] = AppChannel();
		}

		/// <summary>
		/// Returns a fixed "0"; ReceiveClientMessage sends it as csite.
		/// </summary>
		public static string CSite()
		{
			return "0";
		}

		/// <summary>
		/// Returns a fixed "0"; ReceiveClientMessage sends it as ctype.
		/// </summary>
		public static string CType()
		{
			return "0";
		}

		//检查间隔;
		public static bool HttpInterval(long lastTimeStamp, int intervalSecond = 20)
		{
			// True only when strictly more than intervalSecond seconds have passed since
			// lastTimeStamp, in TimeStamp milliseconds. With the default 20 and last = 1000, now =
			// 21000 gives false and now = 21001 gives true.
			return GameUtils.TimeStamp() - lastTimeStamp > intervalSecond * 1000;
		}

		#endregion

		#region 基础服务

		public static Coroutine GetDictionaryById(MonoBehaviour mono, int id,
			Action<string, DictionaryByIdResponse> callback)
		{
			TempData.Clear();
			TempData["id"] = $"{id}";
			AppendCommonData();
			return Post(mono, "user/anon/getDictionaryById", TempData, callback);
		}

		#endregion

		#region 登录相关接口

		public static Coroutine FastLogin(MonoBehaviour mono, string phone, string accessToken, string checkType,
			Action<string, LoginResponse> callback)
		{
			TempData.Clear();
			// The phone key is sent only when phone is non-empty.
			if (!Externs.IsEmpty(phone))
			{
				TempData["phone"] = phone;
			}

			TempData["accessToken"] = accessToken;
			// An empty checkType falls back to the stored UserPrefs.CheckType, formatted as a
			// string.
			if (Externs.IsEmpty(checkType))
			{
				TempData["checkType"] = $"{UserPrefs.CheckType}";
			}
			else
			{
				TempData["checkType"] = checkType;
			}

			AppendCommonData();
			return Post(mono, "user/anon/check/loginOrRegister", TempData, callback, true, "登录中, 请稍后...");
		}

		public static Coroutine LoginOrRegister(MonoBehaviour mono, string phone, string verificationCode,
			Action<string, LoginResponse> callback)
		{
			TempData.Clear();


			TempData["phone"] = phone;
			TempData["verificationCode"] = verificationCode;

			AppendCommonData();
			return Post(mono, "user/vcode/register", TempData, callback, true, "登录中, 请稍后...");
		}

		public static Coroutine GetVerification(MonoBehaviour mono, string phone,
			Action<string, Response> callback)
		{
			TempData.Clear();
			TempData["phone"] = phone;
			AppendCommonData();
			// Typed as the base Response, so the callback sees only result and description.
			return Post(mono, "user/anon/getVerificationCode", TempData,
				callback, true, "正在获取验证码中, 请稍后...");
		}

		#endregion

		#region 积分相关接口

		public static Coroutine GetUserInfo(MonoBehaviour mono, Action<string, UserInfoResponse> callback)
		{
			TempData.Clear();
			AppendCommonData();
			return Get(mono, "user/getUseInfoByUid", TempData, callback);
		}

		public static Coroutine UpdateUserData(MonoBehaviour mono, string alias, long birthday, int sex,
			string headThumb, Action<string, Response> callback)
		{
			TempData.Clear();
			TempData["alias"] = alias;
			// The birthday long is sent as its decimal string and sex as its number.
			TempData["birthday"] = birthday.ToString();
			TempData["sex"] = sex.ToString();
			// A null or empty headThumb is sent as an empty string.
			TempData["headThumb"] = Externs.IsEmpty(headThumb) ? "" : headThumb;
			AppendCommonData();
			return Post(mono, "user/updateUserInfo", TempData, callback, true, "记录宝宝资料中, 请稍后...");
		}

		#endregion

		#region 等级相关接口

		public static Coroutine GetLevelInfo(MonoBehaviour mono, int typeId, Action<string, LevelInfoResponse> callback)
		{
			TempData.Clear();
			TempData["typeId"] = typeId.ToString();
			AppendCommonData();
			return Get(mono, "book/getLevelInfo", TempData, callback);
		}

		#endregion

		#region 阶段课程相关接口

		public static Coroutine GetAppClassInfo(MonoBehaviour mono, int typeId, string level, string clazzRecord,
			Action<string, AppClassInfoResponse> callback)
		{
			TempData.Clear();
			TempData["typeId"] = typeId.ToString();
			TempData["level"] = level;
			TempData["clazzRecord"] = clazzRecord;
			AppendCommonData();
			return Post(mono, "book/getClassInfo", TempData, callback, true, "获取阶段课程中, 请稍后...");
		}

		#endregion

		#region 用户详细信息

		public static Coroutine GetUserPeaNum(MonoBehaviour mono, Action<string, UserPeaNumResponse> callback)
		{
			TempData.Clear();
			AppendCommonData();
			return Get(mono, "book/getUserPeaNum", TempData, callback);
		}

		#endregion

		#region 学习历程学习过程时间点相关接口

		public static Coroutine FindAllByLevel(MonoBehaviour mono, string level,
			Action<string, FindAllByLevelResponse> callback)
		{
			TempData.Clear();
			TempData["level"] = level;
			// classType is fixed to "ZH" for FindAllByLevel, GetStudyProcess and GetStudyReport.
			TempData["classType"] = "ZH";
			AppendCommonData();
			return Post(mono, "book/findAllByLevel", TempData, callback, true, "获取level对应的所有知识点中, 请稍后...");
		}

		public static Coroutine GetStudyProcess(MonoBehaviour mono, Action<string, StudyProcessResponse> callback)
		{
			TempData.Clear();
			TempData["classType"] = "ZH";
			AppendCommonData();
			return Post(mono, "book/getStudyProcess", TempData, callback, true, "获取学习历程中, 请稍后...");
		}

		public static Coroutine GetStudyReport(MonoBehaviour mono, string clzId,
			Action<string, StudyProcessResponse> callback)
		{
			TempData.Clear();
			TempData["clzId"] = clzId;
			TempData["classType"] = "ZH";
			AppendCommonData();
			return Post(mono, "book/getStudyReport", TempData, callback, true, "获取学习历程中, 请稍后...");
		}

		#endregion

		#region 课程相关接口

		public static Coroutine GetClassProgress(MonoBehaviour mono, string uid, string token,
			Action<string, ClassProgressResponse> callback)
		{
			TempData.Clear();
			AppendCommonData();
			// Set after AppendCommonData so the uid and token passed in replace the stored user's
			// values in this request.
			TempData["uid"] = uid;
			TempData["token"] = token;
			return Post(mono, "das/getClassProgress", TempData, callback, true, "正在同步课程学习进度中, 请稍后...");
		}

		public static Coroutine UpdateClassProgress(MonoBehaviour mono, JsonData clsInfos, JsonData chInfos,
			Action<string, Response> callback)
		{
			TempData.Clear();
			// Both structures go into one JSON object with keys cls and ch, sent as the single
			// form field data.
			JsonData jsonData = new JsonData {["cls"] = clsInfos, ["ch"] = chInfos};
			TempData["data"] = jsonData.ToJson();
			AppendCommonData();
			return Post(mono, "das/updateClassProgress", TempData, callback, true, "正在同步课程学习进度中, 请稍后...");
		}

		public static Coroutine UploadClassStudyLog(MonoBehaviour mono, JsonData clsInfos, JsonData chInfos,
			JsonData wrongInfos, Action<string, Response> callback)
		{
			TempData.Clear();
			// Same layout as UpdateClassProgress plus an errs key; it runs without a wait popup.
			JsonData jsonData = new JsonData {["cls"] = clsInfos, ["ch"] = chInfos, ["errs"] = wrongInfos};
			TempData["data"] = jsonData.ToJson();
			AppendCommonData();
			return Post(mono, "das/uploadClassStudyLog", TempData, callback);
		}

		#endregion

		#region APP相关接口

		public static Coroutine CheckAppVersion(MonoBehaviour mono, Action<string, CheckVersionResponse> callback)
		{
			TempData.Clear();
			AppendCommonData();
			return Post(mono, "common/anon/mytApp/checkAppUpdate", TempData, callback, true, "正在检查更新中, 请稍后...");
		}

		public static Coroutine CheckModelForApp(MonoBehaviour mono, Action<string, CheckModelResponse> callback)
		{
			TempData.Clear();
			AppendCommonData();
			// Added after the common fields; it repeats the Version() segment under its own key.
			TempData["payCloseVersion"] = Version();
			return Get(mono, "common/anon/mytApp/checkModelForApp", TempData, callback, false);
		}

		public static Coroutine GetUserAgreement(MonoBehaviour mono, Action<string, UserAgreementResponse> callback)
		{
			TempData.Clear();
			TempData["title"] = "";
			TempData["platForm"] = "u3d";
			AppendCommonData();
			return Get(mono, "book/anon/getUserAgreement", TempData, callback);
		}

		public static Coroutine AddDeviceCode(MonoBehaviour mono, Action<string, Response> callback)
		{
			// AppendCommonData is not called, so the request carries only deviceCode and appNames,
			// without uid or token.
			TempData.Clear();
			TempData["deviceCode"] = DeviceCode();
			TempData["appNames"] = PkgName();
			return Post(mono, "common/static/addDeviceCode", TempData, callback);
		}

		/// <summary>
		/// 收集客户端数据
		/// </summary>
		/// <param name="mono"></param>
		/// <param name="callback"></param>
		/// <returns></returns>
		public static Coroutine ReceiveClientMessage(MonoBehaviour mono, Action<string, Response> callback)
		{
			// On any platform other than Android this returns null without ever calling the
			// callback.
			if (Application.platform != RuntimePlatform.Android)
			{
				return null;
			}

			TempData.Clear();
			AppendCommonData();
			if (Application.platform == RuntimePlatform.Android)
			{
				// The casts assume that PlatformMethod.Instance is a PlatformAndroid on Android;
				// any other instance type would throw InvalidCastException here.
				TempData["imei"] = ((PlatformMethod.PlatformAndroid) PlatformMethod.Instance).GetImei();
				TempData["androidid"] = ((PlatformMethod.PlatformAndroid) PlatformMethod.Instance).GetAndroidId();
				TempData["ip"] = ((PlatformMethod.PlatformAndroid) PlatformMethod.Instance).GetIPAddress();
				TempData["mac"] = ((PlatformMethod.PlatformAndroid) PlatformMethod.Instance).GetMacAddress();
				TempData["ua"] = ((PlatformMethod.PlatformAndroid) PlatformMethod.Instance).GetUA();
				TempData["oaid"] = ((PlatformMethod.PlatformAndroid) PlatformMethod.Instance).GetOaid();
				TempData["geo"] = ((PlatformMethod.PlatformAndroid) PlatformMethod.Instance).GetGeo();
				TempData["os"] = "0";
			}

			TempData["csite"] = CSite();
			TempData["ctype"] = CType();
			return Post(mono, "book/anon/receiveClientMessage", TempData, callback);
		}

		#endregion

		#region 支付相关接口

		/// <summary>
		/// 支付:礼物类型.
		/// </summary>
		/// <param name="mono"></param>
		/// <param name="typeId"></param>
		/// <param name="callback"></param>
		/// <returns></returns>
		public static Coroutine GetPayments(MonoBehaviour mono, int typeId,
			Action<string, PaymentsResponse> callback)
		{
			TempData.Clear();
			AppendCommonData();
			// Added after the common fields, so no common key can replace it.
			TempData["typeId"] = typeId.ToString();
			return Get(mono, "book/getPayments", TempData, callback);
		}

		public static Coroutine GetPayInfo(MonoBehaviour mono, string map, int mapChannel, Action<string, PayResponse> callback)
		{
			TempData.Clear();
			TempData["map"] = map;
			TempData["channel"] = mapChannel.ToString();
			AppendCommonData();
			// No waitInfo is passed, so the popup shows the generic connecting message.
			return Post(mono, "pay/buyGoods", TempData, callback, true);
		}

		#endregion

	}

}
