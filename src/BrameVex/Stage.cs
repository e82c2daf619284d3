using System;
using System.Collections.Generic;

namespace BrameVex
{
	/// <summary>
	/// ステージデータ. JsonUtility で保存・送信されるので、フィールドの名前は変えないこと.
	/// </summary>
	[Serializable]
	public class Stage
	{
		public string name;
		public string owner;
		public string ownerID;
		/// <summary>
		/// 作成したバージョン. StageSelectItem.CheckVersion が実行中のバージョンと比べる.
		/// </summary>
		public float version = Utility.VersionNum;
		public bool isUpload;
		public int waterHeight;
		public int waterType;
		public int playerDirection;
		/// <summary>
		/// 配置できるブロックのID.
		/// </summary>
		public List<int> putBlocks = new List<int>();
		/// <summary>
		/// blocks[x].y[y].z[z] がブロックのID.
		/// </summary>
		public List<Y> blocks = new List<Y>();
	}

	[Serializable]
	public class Y
	{
		public List<Z> y = new List<Z>();
	}

	[Serializable]
	public class Z
	{
		public List<int> z = new List<int>();
	}
}
