/*
 * Turns saved model items into gamification metric values. Each class pairs a metric code with the
 * model type it reacts to. Its Handle casts message.Item to that type and, in most classes, goes
 * on only when the item belongs to AppConfig.User. It then recomputes the metric and sends it
 * through Publish as an AggregationResultMessage. Most metrics are full counts queried again on
 * each event rather than increments. Some add a figure stored in UserStats to a query that takes
 * the date of the stats' ModificationTimestamp, and a few publish a single per-event value
 * instead.
 */
using System;

using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification {
  class AggOpportunityInviteCount : AggregationBase {
    public override string Code {
      get {
        return "opportunity_invite_count";
      }
    }

    /// <summary>
    /// Handle casts message.Item to this same type, so the two must stay in step or the cast
    /// throws.
    /// </summary>
    protected override Type AggregationType {
      get {
        return typeof(OpportunityInvite);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var inviteItem = (OpportunityInvite)message.Item;

      var user = AppConfig.User;

      // Invites sent by other users publish nothing; for the current user the whole count is
      // fetched again, so handling the same invite twice publishes the same value.
      if (inviteItem.InvitedById == user.Id) {
        var count = await OpportunityInvite.CountByInvitingUser(user);
        Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
      }
    }
  }

  class AggOpportunityCreationCount : AggregationBase {
    public override string Code {
      get {
        return "opportunity_creation_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(Opportunity);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var user = AppConfig.User;

      var opp = (Opportunity)message.Item;
      // Only opportunities opened by the current user trigger a recount.
      if (opp.OpenById == user.Id) {
        var count = await Opportunity.OpenedByUserCount(user);
        Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
      }  
    }
  }

  class AggCompanyCreationCount : AggregationBase {
    public override string Code {
      get {
        return "company_creation_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(Company);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model obj) {
      var user = AppConfig.User;

      var company = (Company)obj.Item;
      if (company.CreatedById == user.Id) {
        // The stored CreatedCompaniesCount is added to a query given the date part of
        // ModificationTimestamp; for example, 12 stored plus 3 returned publishes 15.
        var stats = await UserStats.GetForUser(user);
        var count = await Company.CreatedByUserCount(user, stats.ModificationTimestamp.Date);
        count += stats.CreatedCompaniesCount;
        Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
      }
    }
  }

  class AggContactCreationCount : AggregationBase {
    public override string Code {
      get {
        return "contact_creation_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(Contact);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var user = AppConfig.User;

      var contact = (Contact)message.Item;
      if (contact.CreatedById == user.Id) {
        var count = await Contact.CreatedByUserCount(user);
        Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
      }
    }
  }

  class AggAcceptedProposalsCount : AggregationBase {
    public override string Code {
      get {
        return "accepted_proposals_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(Proposal);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model obj) {
      var propItem = (Proposal)obj.Item;

      var user = AppConfig.User;

      if (propItem.OpenById == user.Id) {
        // Same pattern as company creation: stored AcceptedProposalsCount plus the accepted count
        // the query returns for the stats' modification date.
        var stats = await UserStats.GetForUser(user);
        var count = await Proposal.AcceptedCount(user, stats.ModificationTimestamp.Date);
        count += stats.AcceptedProposalsCount;
        Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
      }
    }
  }

  class AggCountVisitsDoneInWeek : AggregationBase {
    public override string Code {
      get {
        return "done_visits_in_week";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(Visit);
      }
    }


    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var user = AppConfig.User;
      var visit = (Visit)message.Item;
      // A visit carries no person of its own, so ownership is read from its appointment; a visit
      // with no EndTime publishes nothing.
      var apt = (await Db.GetWithChildren<Appointment>(visit.AppointmentId));
      if (apt.PersonId == user.Id) {
        if (visit.EndTime != null) {
          var count = await Appointment.DoneAppointmentsInWeekCount(user);
          Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
        }
      }
    }
  }

  class AggCountSuggestionVisits : AggregationBase {
    public override string Code {
      get {
        return "suggestion_visits_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(Appointment);
      }
    }


    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var user = AppConfig.User;
      var apt = (Appointment)message.Item;

      // Only appointments of the current user with Status "D" publish, and the value is the stored
      // SuggestedVisitsCount plus the queried count.
      if (apt.PersonId == user.Id && apt.Status == "D") {
        var stats = await UserStats.GetForUser(user);
        var count = stats.SuggestedVisitsCount;
        count += await Appointment.DoneSuggestionVisitsCount(user);
        Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
      }
    }
  }

  class AggPhoneCallCount : AggregationBase {
    public override string Code {
      get {
        return "phone_call_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(PhoneCall);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var user = AppConfig.User;

      var call = (PhoneCall)message.Item;
      // Ownership comes from the call's appointment, and a call publishes only once both StartTime
      // and EndTime are set.
      var apt = await Db.Get<Appointment>(call.AppointmentId);
      if (apt.PersonId == user.Id) {
        if (call.StartTime != null && call.EndTime != null) {
          var count = await PhoneCall.CountByUser(user);
          Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
        }
      } 
    }
  }

  class AggCalcDoneVisitDuration : AggregationBase {
    public override string Code {
      get {
        return "done_visit_duration";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(Visit);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model obj) {
      var user = AppConfig.User;
      var visit = (Visit)obj.Item;

      var apt = await Db.GetWithChildren<Appointment>(visit.AppointmentId);

      if (apt.PersonId == user.Id) {
        // The comparisons are lifted on nullable values, so a null StartTime or EndTime is false
        // and nothing is published. Visits where the end is not after the start are skipped as
        // well. Start 09:00 and end 10:30 publishes a TimeSpan of 1:30.
        if (visit.StartTime > DateTime.MinValue && visit.EndTime > visit.StartTime) {
          Publish(new Gamification.Aggregations.AggregationResultMessage(this, visit.EndTime.Value - visit.StartTime.Value));
        }
      }
    }  
  }

  class AggBreakCount : AggregationBase {
    public override string Code {
      get {
        return "break_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(UserBreakInfo);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model obj) {
      var breakItem = (UserBreakInfo)obj.Item;

      var user = AppConfig.User;

      // Only breaks recorded for the current user trigger a recount.
      if (breakItem.UserId == user.Id) {
        var count = await UserBreakInfo.CountByUser(user);
        Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
      }
    }
  }

  class AggCompanyTagAttributionCount : AggregationBase {
    public override string Code {
      get {
        return "company_tag_attribution_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(TagAttribution);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var attrib = (TagAttribution)message.Item;

      // No user check is made here; each attribution with no GlobalId and a CompanyId publishes
      // the value 1 rather than a total.
      if (attrib.GlobalId == null) {
        if (attrib.CompanyId != null) {
          Publish(new Gamification.Aggregations.AggregationResultMessage(this, 1));
        }
      }
    }
  }

  class AggCompletedGoalsCount : AggregationBase {
    public override string Code {
      get {
        return "completed_goals_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(GoalAttributionStats);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var stats = (GoalAttributionStats)message.Item;

      var user = AppConfig.User;

      if (stats.UserId == user.Id) {
        // Both goal handlers react only once UserCompletionDate is set. The completed count adds
        // the stored CompletedGoalsCount to the query result.
        if (stats.UserCompletionDate != null) {
          var localStats = await UserStats.GetForUser(user);
          var count = localStats.CompletedGoalsCount;
          var count2 = await GoalAttributionStats.CompletedCount(user);
          count += count2;
          Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
        }
      }
    }
  }

  class AggFailedGoalsCount : AggregationBase {
    public override string Code {
      get {
        return "failed_goals_count";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(GoalAttributionStats);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var stats = (GoalAttributionStats)message.Item;

      var user = AppConfig.User;

      if (stats.UserId == user.Id) {
        if (stats.UserCompletionDate != null) {
          // Unlike the completed count, no stored UserStats value is added here.
          var count = await GoalAttributionStats.FailedCount(user);
          Publish(new Gamification.Aggregations.AggregationResultMessage(this, count));
        }
      }
    }
  }

  class AggGoalCompletionTimeRatio : AggregationBase {
    public override string Code {
      get {
        return "goal_completion_time_ratio";
      }
    }

    protected override Type AggregationType {
      get {
        return typeof(GoalAttributionStats);
      }
    }

    protected override async System.Threading.Tasks.Task Handle(string database, Model message) {
      var stats = (GoalAttributionStats)message.Item;

      var user = AppConfig.User;

      if (stats.UserId == user.Id) {
        // The ratio is time taken over time allowed, both measured from StartDate. For example,
        // start on day 0, due on day 10 and completed on day 5 gives 5 / 10 = 0.5, and finishing
        // after the due date gives a value above 1.
        if (stats.UserCompletionDate != null && stats.UserCompletionDate != DateTime.MinValue) {
          var totalDuration = stats.DueDate - stats.StartDate;
          var userDuration = stats.UserCompletionDate.Value - stats.StartDate;

          if (totalDuration != TimeSpan.Zero) {
            var ratio = userDuration.TotalDays / totalDuration.TotalDays;

            Publish(new Gamification.Aggregations.AggregationResultMessage(this, ratio));
          } else {
            // A goal whose DueDate equals StartDate has no time allowed to divide by, so it throws
            // instead of publishing.
            throw new InvalidOperationException(string.Format("Goal {0} - duration is zero", stats.GoalId));
          }
        }
      }
    }
  }
}
