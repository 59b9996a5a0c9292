// 用户设置。
namespace Ixdelin.Entity
{
    public class Global_Setting
    {
        public static Global_Setting Instance { get; } = new Global_Setting();

        /// <summary>
        /// true 为自动挡，false 为手动挡。
        /// </summary>
        public bool userGearAutoType;
    }
}
