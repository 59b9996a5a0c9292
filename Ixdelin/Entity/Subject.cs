// 科目。
namespace Ixdelin.Entity
{
    /// <summary>
    /// Subject2 is 0, the default of an unset Subject.
    /// </summary>
    public enum Subject
    {
        Subject2,
        Subject3
    }
}
