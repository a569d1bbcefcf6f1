namespace RenreVia
{
    /// <summary>
    /// Registered in EventManager.Visitors: one overload per event type, and Visit(IEvent) for the
    /// call made from the base Event&lt;T&gt;.
    /// </summary>
    public interface IEventVisitor
    {
        void Visit(IEvent e);
        void Visit(FacebookSignIn e);
        void Visit(FriendInvited e);
        void Visit(LevelPassed e);
        void Visit(LevelFailed e);
        void Visit(NextLevel e);
        void Visit(GameRated e);
        void Visit(FeedbackSent e);
        void Visit(FriendHelpAsked e);
        void Visit(WeeklyRankBuilt e);
        void Visit(AlltimeRankBuilt e);
        void Visit(Overtake e);
        void Visit(QuestionAnswered e);
        void Visit(QuestionFailed e);
        void Visit(LongSession e);
        void Visit(AnswerShared e);
        void Visit(FriendVehiclesUpdate e);
    }
}
