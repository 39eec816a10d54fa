public partial class AudioPlayerNode
{
    private void SetPosition()
    {
        // With no audio data the time change is skipped; Run still runs.
        GetAudioData()?.ChangeTime(m_PositionFloatIn.GetFloat());
        Run();
    }
}
