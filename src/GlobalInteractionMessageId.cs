/// <summary>
/// The ids of GlobalInteraction's registry; the comment on each says what its payload is.
/// </summary>
public enum GlobalInteractionMessageId
{
    /// <summary>
    /// Values follow position, so inserting or reordering members renumbers all later ids, and
    /// anything that stored an id as a number would then mean another message.
    /// </summary>
    AddChatAudioCommond, //StartChatVideoProocess
    AvatarChange, //ResItem
    ChangeMicroPhone, //string, the microphone name
    ChatKeypadInputText, //string
    ChatManualAudioInputText, //string
    EndReceiveTextFromChatGPT, //ReceiveTextFromChatGPT
    EnterWaitInputOrListen, //null
    FreshPreviewItemUIEvent, //null
    InputBigText, //string, a finished input
    InputSmallText, //string, a partial input
    ListenedSomeOneSpeak, //null
    LongTimeWaitInput, //int, seconds waited
    PlayAudioClipText, //PlayAudioClipText
    PostChatVideo, //ChatVideo
    SendTextToChatGPT, //string
    SpeakToTextFailed, //null
    StartRecieveTextFromChatGPT, //bool, true when the TTS engine refused for lack of a key
    TouchAvatarPart, //HumanBodyBones
    TransSpeackToText, //null
    UpdateChatContentFile, //null
}
