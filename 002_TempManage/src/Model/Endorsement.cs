using TempManage.Utils;
using System;

namespace TempManage.Model
{
    /// <summary>
    /// 表 Endorsement 的业务类
    /// </summary>
    public class Endorsement
    {
        /// <summary>自增ID</summary>
        public Int32 ID { get; set; }
        /// <summary>背书名称</summary>
        public string EndorsementName { get; set; }
        /// <summary>创建时间</summary>
        public Int64 CreateTime { get; set; }
        /// <summary>是否删除. 0:否 1:是</summary>
        public Int32 IsDelete { get; set; }

        /// <summary>
        /// 实例化
        /// </summary>
        public Endorsement()
        {
            this.ID = 0;// 自增ID
            this.CreateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
            this.IsDelete = 0;// 是否删除. 0:否 1:是
        }
    }
}
