using UnityEngine.Events;

namespace Ixdelin.Event
{
    /// <summary>
    /// 语音播报事件数据(TextToVoice): data 为要读的文字, 读完后调用 OnSpeakComplete。
    /// </summary>
    public class TtsEventData : EventData
    {
        public UnityAction OnSpeakComplete;
    }
}
