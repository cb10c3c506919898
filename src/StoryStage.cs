/// <summary>
/// Steps of the story, in the order the chat reaches them.
/// </summary>
public enum StoryStage
{
    IntroConversation,
    IntroChoice,
    HangoverChoice,
    BoxQuestionChoice,
    WaitingForBoxTurn,
    ColorPromptPending,
    ColorChoice,
    WaitingForBoxOpen,
    RevealPromptPending,
    RevealReactionChoice,
    TradeReactionChoice,
    TradePreferenceChoice,
    AddressChoice,
    SecondFloorChoice,
    MemoryChoice,
    WaitingForFigureClick,
    SecondMimiPopupPending,
    SecondMimiReplyChoice,
    SecondOriginalPopupPending,
    Done
}
