// 回放与成绩相关的设置：当前科目、项目名和是否通过。
public class Playback_Settings
{
    public static Playback_Settings Instance { get; } = new Playback_Settings();

    public bool pass;

    public string projectName;

    /// <summary>
    /// "subject2" 或 "subject3"。
    /// </summary>
    public string subjectName;
}
