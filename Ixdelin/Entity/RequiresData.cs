// 项目要求与评判标准的 JSON 数据：{"subject2":[RequireItem...],"subject3":[...]}。
using System.Collections.Generic;

namespace Ixdelin.Entity
{
    public class RequiresData
    {
        public List<RequireItem> subject2;
        public List<RequireItem> subject3;
    }

    /// <summary>
    /// One module's texts. The lists stay null when the JSON omits them, since nothing here
    /// initialises them.
    /// </summary>
    public class RequireItem
    {
        public string moduleName;
        public List<string> requireMsg;
        public List<string> judgmentMsg;
    }
}
