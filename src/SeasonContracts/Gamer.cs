/*
 * Describes a player's machine and game setup as a serializable record: system, language, CPU,
 * memory, display and graphics settings, area and membership. The player's GamerPlay entries are
 * attached as a list. That list is created with each instance, so callers can add entries without
 * allocating it first. ToString gives a space-separated hardware summary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 玩家游戏
    /// </summary>
    [DataContract]
    public class Gamer : RecordBase
    {
        /// <summary>
        /// 虚拟机模式
        /// </summary>
        [DataMember]
        public bool Virtual1 { get; set; }
        /// <summary>
        /// 联网
        /// </summary>
        [DataMember]
        public bool Net { get; set; }
        /// <summary>
        /// 系统
        /// </summary>
        [DataMember]
        public string System { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        [DataMember]
        public string Language { get; set; }
        /// <summary>
        /// CPU
        /// </summary>
        [DataMember]
        public string CPU { get; set; }
        /// <summary>
        /// 内存
        /// </summary>
        [DataMember]
        public string Memory { get; set; }
        /// <summary>
        /// 计算机名
        /// </summary>
        [DataMember]
        public string Computer { get; set; }
        /// <summary>
        /// 游戏目录
        /// </summary>
        [DataMember]
        public string Folder { get; set; }
        /// <summary>
        /// 虚拟机模式
        /// </summary>
        [DataMember]
        public bool Virtual2 { get; set; }
        /// <summary>
        /// 全屏
        /// </summary>
        [DataMember]
        public bool FullScreen { get; set; }
        /// <summary>
        /// 分辨率
        /// </summary>
        [DataMember]
        public string Resolution { get; set; }
        /// <summary>
        /// 显卡
        /// </summary>
        [DataMember]
        public string GraphicCard { get; set; }
        /// <summary>
        /// Graphics card memory is kept as a string and printed by ToString right after the card
        /// name.
        /// </summary>
        [DataMember]
        public string GraphicCardMemory { get; set; }
        /// <summary>
        /// DesktopResolution is serialized but, unlike Resolution, is not shown by ToString.
        /// </summary>
        [DataMember]
        public string DesktopResolution { get; set; }
        /// <summary>
        /// 是否是会员
        /// </summary>
        [DataMember]
        public bool IsMember { get; set; }
        /// <summary>
        /// 地区（设备IP）
        /// </summary>
        [DataMember]
        public string Area { get; set; }
        /// <summary>
        /// Extend1 to Extend3 are free string slots that are serialized with the record; nothing in
        /// this class reads them.
        /// </summary>
        [DataMember]
        public string Extend1 { get; set; }
        [DataMember]
        public string Extend2 { get; set; }
        [DataMember]
        public string Extend3 { get; set; }
        /// <summary>
        /// 玩家游戏记录列表
        /// </summary>
        [DataMember]
        public List<GamerPlay> GamerPlayList = new List<GamerPlay>();

        public override string ToString()
        {
            // FullScreen is a bool, so it prints as "True" or "False". Virtual1, Virtual2, Net,
            // IsMember, Area and the Extend fields are left out.
            return this.Computer + " " + this.System + " " + this.CPU + " " + this.Memory + " " + this.Folder + " " + this.FullScreen + " " + this.Language + " " + this.Resolution + " " + this.GraphicCard + " " + this.GraphicCardMemory;
        }
    }
}
