/*
 * Keeps up to three save slots, each created on first request, and each holding one serializable
 * Content with score, unlocks, per-stage results, settings and owner data. Content flattens its
 * stage-result dictionary into two parallel lists before JsonUtility serializes it, and rebuilds
 * the dictionary after deserializing. Save turns the content into JSON, XORs its UTF-8 bytes with
 * a repeating key and writes each byte as three decimal digits. Load reverses those steps and
 * replaces the content, or writes a new file when none exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class SaveData
{
	private const string FileName = "save.dat";
	private const string FileKey = "data";
	private const string EncryptKey = "YOUR_SAVE_KEY";

	/// <summary>
	/// Slot used by the parameterless Instance and by GetContent; Instance returns null for a value
	/// outside 0 to 2.
	/// </summary>
	public static int CurrentDataNum = 0;
	private static SaveData[] Data = new SaveData[3];

	private Content content = new Content();

	[Serializable]
	public class Content : ISerializationCallbackReceiver
	{
		public int score;
		public List<bool> unlockStage;
		public List<int> unlockBlock;

		/// <summary>
		/// JsonUtility does not serialize Dictionary, so this map is written and read through the
		/// two lists below.
		/// </summary>
		public Dictionary<string, StageResult> stageResult;
		[SerializeField]
		private List<string> stageResultKey;
		[SerializeField]
		private List<StageResult> stageResultValue;
		public int screen = 2;
		public double BGMVolume = 0.5d;
		public double SEVolume = 0.5d;
		public List<Key> keyConfig = new List<Key>();
		public int direction = 0;

		public string ownerName = "食べてもいい人類";
		public string ownerId = Guid.NewGuid().ToString("N");
		public bool first;

		public Content()
		{
			// ステージが未解放かどうか
			unlockStage = new List<bool>();
			
			// ステージでの解放できるブロック数
			unlockBlock = new List<int>( new int[]{1,2,3,12,50} );
			stageResultKey = new List<string>();
			stageResultValue = new List<StageResult>();
			stageResult = new Dictionary<string, StageResult>();
		}

		/// <summary>
		/// Keys and Values enumerate in matching order, so index i of both lists forms one pair.
		/// </summary>
		public void OnBeforeSerialize()
		{
			stageResultKey =
				new List<string>( stageResult.Keys );
			stageResultValue =
				new List<StageResult>( stageResult.Values );
		}

		public void OnAfterDeserialize()
		{
			// Min keeps extra entries in the longer list from being read; a duplicate key would
			// make Add throw.
			var count = Math.Min( stageResultKey.Count, stageResultValue.Count );
			stageResult = new Dictionary<string, StageResult>( count );
			
			for( var i = 0; i < count; ++i )
			{
				stageResult.Add( stageResultKey[i], stageResultValue[i] );
			}
		}

		public StageResult GetStageResult(string key)
		{
			// A missing key is inserted with a default StageResult, so a lookup alone adds an
			// entry that will be saved.
			if( stageResult.ContainsKey(key) ) 
			{
				return stageResult[ key ];
			}
			else 
			{
				stageResult.Add(key, new StageResult());
				return stageResult[ key ];
			}
		}

		public void SetStageResult(string key, StageResult result)
		{
			// Inserts or overwrites the entry for the key.
			if( stageResult.ContainsKey(key) )
			{
				stageResult[ key ] = result;
			}
			else
			{
				stageResult.Add( key, result);
			}
		}
	}

	[Serializable]
	public class StageResult
	{
		public bool clear;
		public int star;
		public int play;
        public bool good;

		public StageResult()
		{
			clear = false;
			star = 0;
			play = 0;
            good = false;
		}
	}

	// 方向
	[Serializable]
	public class Key
	{
		public int key = -1;
		public int axis = -1;
		public bool positive = true;
	}
	
	public static SaveData Instance()
	{
		return Instance( CurrentDataNum );
	}

	public static SaveData Instance(int num)
	{
		if( num < 0 || ( num >= Data.Length ) )
		{
			return null;
		}

		// Slots are created on first access and then reused.
		if( Data[ num ] == null )
		{
			Data[ num ] = new SaveData();
		}
		
		return Data[ num ];
	}

	public static Content GetContent() 
	{
		return Instance().content;
	}

	public void Save() 
	{
		var filePath = Application.persistentDataPath + "/" + FileName;
		
		string jsonData = JsonUtility.ToJson(content);
		Debug.Log("Save json \n"  + jsonData);
		var enc = Encoding.UTF8;
		
		// The encoded text holds only digits, three per byte.
		File.WriteAllText(filePath, encode(jsonData, EncryptKey), enc);
	}

	public void Load() 
	{
		var filePath = Application.persistentDataPath + "/" + FileName;
		
		if (File.Exists(filePath)) {
			var enc = Encoding.UTF8;
			
			string jsonData = decode(File.ReadAllText(filePath, enc), EncryptKey) + "  \n\n";
			Debug.Log("Load json \n"  + jsonData);
			content = JsonUtility.FromJson<Content>(jsonData);
		} 
		else 
		{
			// With no file, the current content is written so a file exists from then on.
			Save ();
		}
	}

	
	/// <summary>
	/// 暗号化
	/// </summary>
	/// <param name="source">暗号化する文字列</param>
	/// <param name="key">暗号キー ASCII文字のみ</param>
	/// <returns>暗号化された数字文字</returns>
	public static string encode(string source, string key)
	{

		// Byte i is XORed with key byte i modulo the key length; for example a byte 65 XORed with
		// a key byte 3 gives 66, written as "066".
		byte[] src = System.Text.Encoding.UTF8.GetBytes(source);
		byte[] kye = System.Text.Encoding.UTF8.GetBytes(key);
		int kcount = 0;
		string passwd = string.Empty;
		for (int i = 0; i < src.Length; ++i)
		{
			// kcount runs 1 up to the key length and then back to 1, which cycles through the key
			// bytes.
			if (kcount < kye.Length) kcount++;
			else kcount = 1;
			src[i] = (byte)(src[i] ^ kye[kcount - 1]);
			passwd += string.Format("{0:000}", src[i]);
		}
		return passwd;
	}
	
	/// <summary>
	/// 複号化
	/// </summary>
	/// <param name="source">複号化する数字文字列</param>
	/// <param name="key">暗号キー ASCII文字のみ</param>
	/// <returns>複号化された文字</returns>
	public static string decode(string source, string key)
	{
		byte[] kye = System.Text.Encoding.UTF8.GetBytes(key);
		// Every three characters form one byte; a tail shorter than three characters is ignored,
		// and byte.Parse throws on a group that is not a number from 0 to 255.
		byte[] cdn = new byte[source.Length / 3];
		for (int i = 0; i < source.Length / 3; ++i)
		{
			cdn[i] = byte.Parse(source.Substring(i * 3, 3));
		}
		int kcount = 0;
		for (int i = 0; i < cdn.Length; ++i)
		{
			if (kcount < kye.Length) kcount++;
			else kcount = 1;
			// XOR with the same key cycle undoes encode, since XOR twice with one byte restores
			// the value.
			cdn[i] = (byte)(cdn[i] ^ kye[kcount - 1]);
		}
		return System.Text.Encoding.UTF8.GetString(cdn);
	}
}
