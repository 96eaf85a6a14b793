/*
 * Payload broadcast through MessagingCenter when an achievement unlocks; it carries the
 * achievement, which must not be null, and does not keep the sender.
 */
using System;
using Ixnovik.Databases.Models;

namespace Ixnovik.Gamification.Achievements {
    public class AchievementUnlockedMessage {
        public Achievement Achievement { get; private set; }

        public AchievementUnlockedMessage(AchievementEvaluator sender, Achievement achievement) {
            if (achievement == null) throw new ArgumentNullException(nameof(achievement));

            Achievement = achievement;
        }
    }
}
