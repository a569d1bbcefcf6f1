/*
 * Defines the game's event types and how firing one reaches its listeners. Each concrete event
 * derives from Event<T> with itself as T. FireEvent first passes the event to every visitor in the
 * EventManager singleton's Visitors list, then invokes the static OnFireEvent delegate for that
 * concrete type. Subclasses override InitVisit and Instance so that visitors and subscribers
 * receive the concrete type, and they carry their payload in readonly fields set by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;

namespace RenreVia
{
    public class EventManager : Singleton<EventManager>
    {
        /// <summary>
        /// Event&lt;T&gt;.Accept walks this list in list order on every fire. Adding or removing a
        /// visitor from inside a Visit call would invalidate that foreach enumeration and throw
        /// InvalidOperationException.
        /// </summary>
        public List<IEventVisitor> Visitors = new List<IEventVisitor>();

        public Action<Event> OnEventFired = t => { };

        public void FireEvent(IEvent e)
        {

        }
    }

    /// <summary>
    /// T names the deriving class itself, which lets Instance and OnFireEvent be typed to the
    /// concrete event.
    /// </summary>
    public abstract class Event<T> : IEvent where T : IEvent
    {
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so LevelPassed and
        /// LevelFailed each get their own OnFireEvent. The no-op default lets FireEvent invoke it
        /// without a null check. Subscribers should attach with += so that other handlers stay
        /// attached.
        /// </summary>
        public static Action<T> OnFireEvent = e => { };

        protected abstract T Instance { get; }

        public virtual void Accept()
        {
            foreach (var visitor in Singleton<EventManager>.Instance.Visitors)
            {
                InitVisit(visitor);
            }
        }

        /// <summary>
        /// Visitors are notified before typed subscribers, and both run synchronously on the
        /// caller's thread.
        /// </summary>
        public virtual void FireEvent()
        {
            Accept();
            OnFireEvent.Invoke(Instance);
        }

        /// <summary>
        /// The compiler picks the visitor.Visit overload from the static type of this, which is
        /// Event&lt;T&gt; here. Each subclass overrides this method so that the same call binds to
        /// the Visit overload for its own concrete type.
        /// </summary>
        protected virtual void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    public class FacebookSignIn : Event<FacebookSignIn>
    {
        /// <summary>
        /// Here this is typed FacebookSignIn, so the call binds to that type's Visit overload.
        /// Every other event class repeats this override for the same reason.
        /// </summary>
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Returns this typed as T, so FireEvent can hand subscribers the concrete event without a
        /// cast.
        /// </summary>
        protected override FacebookSignIn Instance
        {
            get { return this; }
        }
    }

    public class FriendInvited : Event<FriendInvited>
    {
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override FriendInvited Instance
        {
            get { return this; }
        }
    }

    public class LevelPassed : Event<LevelPassed>
    {
        /// <summary>
        /// The payload fields are readonly and set once in the constructor, so visitors and
        /// subscribers all see the same values.
        /// </summary>
        public readonly int Level;

        public readonly int CoinReward;

        public readonly int HintReward;

        public LevelPassed(int level, int coinReward, int hintReward)
        {
            Level = level;
            CoinReward = coinReward;
            HintReward = hintReward;
        }

        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override LevelPassed Instance
        {
            get { return this; }
        }
    }

    public class LevelFailed : Event<LevelFailed>
    {
        public readonly int Level;
        
        public LevelFailed(int level)
        {
            Level = level;
        }

        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override LevelFailed Instance
        {
            get { return this; }
        }
    }

    public class NextLevel : Event<NextLevel>
    {
        public readonly int Level;

        public NextLevel(int level)
        {
            Level = level;
        }

        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override NextLevel Instance
        {
            get { return this; }
        }
    }

    public class GameRated : Event<GameRated>
    {
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override GameRated Instance
        {
            get { return this; }
        }
    }

    public class FeedbackSent : Event<FeedbackSent>
    {
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override FeedbackSent Instance
        {
            get { return this; }
        }
    }

    public class FriendHelpAsked : Event<FriendHelpAsked>
    {
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override FriendHelpAsked Instance
        {
            get { return this; }
        }
    }

    public class WeeklyRankBuilt : Event<WeeklyRankBuilt>
    {
        public readonly int RankPosition;

        public WeeklyRankBuilt(int rankPosition)
        {
            RankPosition = rankPosition;
        }
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override WeeklyRankBuilt Instance
        {
            get { return this; }
        }
    }

    public class AlltimeRankBuilt : Event<AlltimeRankBuilt>
    {
        public readonly int RankPosition;

        public AlltimeRankBuilt(int rankPosition)
        {
            RankPosition = rankPosition;
        }
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override AlltimeRankBuilt Instance
        {
            get { return this; }
        }
    }

    public class Overtake : Event<Overtake>
    {
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override Overtake Instance
        {
            get { return this; }
        }
    }

    public class QuestionAnswered : Event<QuestionAnswered>
    {
        public readonly int QuestionId;

        public readonly Question.QuestionType QuestionType;

        /// <summary>
        /// Inside this class, Time names this field rather than UnityEngine.Time, because member
        /// lookup finds the field before the imported type.
        /// </summary>
        public readonly float Time;

        public QuestionAnswered(int questionId, Question.QuestionType type, float time)
        {
            QuestionId = questionId;
            QuestionType = type;
            Time = time;
        }

        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override QuestionAnswered Instance
        {
            get { return this; }
        }
    }

    public class QuestionFailed : Event<QuestionFailed>
    {
        public readonly int QuestionId;

        public QuestionFailed(int questionId)
        {
            QuestionId = questionId;
        }

        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override QuestionFailed Instance
        {
            get { return this; }
        }
    }

    public class LongSession : Event<LongSession>
    {
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override LongSession Instance
        {
            get { return this; }
        }
    }

    public class AnswerShared : Event<AnswerShared>
    {
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override AnswerShared Instance
        {
            get { return this; }
        }
    }

    public class FriendVehiclesUpdate : Event<FriendVehiclesUpdate>
    {
        public readonly ParseObject[] FriendsData;

        public FriendVehiclesUpdate(IEnumerable<ParseObject> friendsData)
        {
            // ToArray copies the sequence at construction, so a lazy query is enumerated only once
            // and later changes to the source do not reach visitors. A null argument throws
            // ArgumentNullException here.
            FriendsData = friendsData.ToArray();
        }
        protected override void InitVisit(IEventVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override FriendVehiclesUpdate Instance
        {
            get { return this; }
        }
    }
}
