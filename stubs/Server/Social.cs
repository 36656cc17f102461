// Stands in for the app's backend web service: leaderboard, followers and teams.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class BackendServer
{
	private const int Leader = 1, Administrator = 2, Coach = 3, Member = 4;

	private JObject Leaderboard(Call c)
	{
		IEnumerable<JObject> users = db.Where("users", u => u.S("company") == c.user.S("company"))
			.Select(u => UserOut(u, u.I("id") == c.me ? 0 : 1))
			.OrderByDescending(u => (int)u["pointsThisWeek"]).ThenByDescending(u => (int)u["pointsToday"]).ThenBy(u => (string)u["full_name"]);
		return Ok(new JObject { ["user_list"] = new JArray(users) });
	}

	private bool Follows(int follower, int followee)
	{
		return db.T("follow_pairs").Any(f => f.I("follower_id") == follower && f.I("followee_id") == followee);
	}

	private JArray FollowList(Call c, IEnumerable<int> ids)
	{
		return new JArray(ids.Select(id => db.Find("users", id)).Where(u => u != null).Select(u =>
		{
			JObject o = UserOut(u, 1);
			o["isFollowing"] = Follows(c.me, u.I("id"));
			return o;
		}));
	}

	private JObject Followers(Call c)
	{
		return Ok(new JObject { ["followers"] = FollowList(c, db.Where("follow_pairs", f => f.I("followee_id") == c.me).Select(f => f.I("follower_id"))) });
	}

	private JObject Following(Call c)
	{
		return Ok(new JObject { ["following"] = FollowList(c, db.Where("follow_pairs", f => f.I("follower_id") == c.me).Select(f => f.I("followee_id"))) });
	}

	private JObject Follow(Call c, int userId, bool follow)
	{
		if (db.Find("users", userId) == null || userId == c.me) return Fail("notFound");
		if (!follow) db.Delete("follow_pairs", f => f.I("follower_id") == c.me && f.I("followee_id") == userId);
		else if (!Follows(c.me, userId)) db.Insert("follow_pairs", new JObject { ["follower_id"] = c.me, ["followee_id"] = userId });
		return Ok();
	}

	private JObject MyTeamSubscription(Call c, int? teamId)
	{
		return db.T("team_subscriptions").FirstOrDefault(s => s.I("team_id") == teamId && s.I("user_id") == c.me);
	}

	// A team as the viewer sees it: the viewer's own membership, the member count and the leader.
	private JObject TeamOut(Call c, JObject team)
	{
		JObject mine = MyTeamSubscription(c, team.I("id"));
		JObject o = Store.Out("teams", team);
		o["is_verified"] = mine == null ? 0 : mine.I("is_verified");
		o["subscription_id"] = mine == null ? 0 : mine.I("id");
		o["subscription_count"] = db.T("team_subscriptions").Count(s => s.I("team_id") == team.I("id") && s.I("is_verified") == 1);
		JObject leader = db.Find("users", team.I("owner_id"));
		o["leader_object"] = leader == null ? null : UserOut(leader, leader.I("id") == c.me ? 0 : 1);
		return o;
	}

	private JObject TeamIndex(Call c)
	{
		HashSet<int> knownIds = new HashSet<int>(c.AInt("known_ids"));
		JArray known = new JArray(), teams = new JArray();
		foreach (JObject mine in db.Where("team_subscriptions", s => s.I("user_id") == c.me))
		{
			JObject team = db.Find("teams", mine.I("team_id"));
			if (team == null) continue;
			JObject o = TeamOut(c, team);
			if (knownIds.Contains(team.I("id"))) known.Add(new JObject { [team.I("id").ToString()] = o["subscription_count"].ToString() });
			else teams.Add(o);
		}
		return Ok(new JObject { ["teams"] = teams, ["known"] = known });
	}

	// team/create/ and team/edit/; create with the id of a team the user leads renames it.
	private JObject TeamSave(Call c, bool edit)
	{
		string name = (c.F("name") ?? "").Trim();
		if (name.Length == 0) return Fail("validationFailed", new JObject { ["name"] = Rule("isEmpty") });
		JObject team = db.Find("teams", c.FInt("team_id"));
		if (team != null || edit)
		{
			JObject mine = MyTeamSubscription(c, c.FInt("team_id"));
			if (team == null || mine == null || mine.I("is_verified") != 1 || mine.I("permission_id") > Administrator) return Fail("notAllowed");
			team["name"] = name;
			return Ok(new JObject { ["team"] = TeamOut(c, team) });
		}
		team = db.Insert("teams", new JObject { ["name"] = name, ["owner_id"] = c.me });
		db.Insert("team_subscriptions", new JObject { ["user_id"] = c.me, ["team_id"] = team.I("id"), ["permission_id"] = Leader, ["is_verified"] = 1 });
		return Ok(new JObject { ["team"] = TeamOut(c, team) });
	}

	private JObject TeamDelete(Call c)
	{
		JObject team = db.Find("teams", c.FInt("team_id"));
		if (team == null || team.I("owner_id") != c.me) return Fail("notAllowed");
		DeleteRow("teams", team);
		return Ok();
	}

	private JObject TeamView(Call c)
	{
		int? teamId = c.FInt("team_id");
		if (MyTeamSubscription(c, teamId) == null) return Fail("notAllowed");
		JArray list = new JArray();
		foreach (JObject s in db.Where("team_subscriptions", s => s.I("team_id") == teamId))
		{
			JObject user = db.Find("users", s.I("user_id"));
			if (user == null) continue;
			JObject o = Store.Out("team_subscriptions", s);
			o["user"] = UserOut(user, 1);
			list.Add(o);
		}
		return Ok(new JObject { ["team_subscriptions"] = list });
	}

	// The viewer's verified membership, if it ranks at least as high as the given level.
	private JObject Ranked(Call c, int? teamId, int level)
	{
		JObject mine = MyTeamSubscription(c, teamId);
		return mine != null && mine.I("is_verified") == 1 && mine.I("permission_id") <= level ? mine : null;
	}

	private JObject TeamInvite(Call c)
	{
		int? teamId = c.FInt("team_id");
		if (Ranked(c, teamId, Administrator) == null) return Fail("notAllowed");
		foreach (int userId in c.AInt("user_ids").Distinct())
		{
			if (db.Find("users", userId) == null || db.T("team_subscriptions").Any(s => s.I("team_id") == teamId && s.I("user_id") == userId)) continue;
			db.Insert("team_subscriptions", new JObject { ["user_id"] = userId, ["team_id"] = teamId, ["permission_id"] = Member, ["is_verified"] = 0 });
		}
		return Ok();
	}

	private JObject TeamRespond(Call c)
	{
		JObject s = db.Find("team_subscriptions", c.FInt("subscription_id"));
		if (s == null || s.I("user_id") != c.me) return Fail("notFound");
		if (c.FInt("is_accepted") == 1) s["is_verified"] = 1;
		else db.T("team_subscriptions").Remove(s);
		return Ok();
	}

	private JObject TeamPermission(Call c)
	{
		int? teamId = c.FInt("team_id"), permission = c.FInt("permission_id");
		JObject mine = Ranked(c, teamId, Administrator), target = db.Find("team_subscriptions", c.FInt("subscription_id"));
		if (mine == null || target == null || target.I("team_id") != teamId || target.I("permission_id") <= mine.I("permission_id")
			|| permission == null || permission < Administrator || permission > Member) return Fail("notAllowed");
		target["permission_id"] = permission;
		return Ok();
	}

	private JObject TeamRemove(Call c)
	{
		int? teamId = c.FInt("team_id");
		JObject target = db.Find("team_subscriptions", c.FInt("subscription_id"));
		if (target == null || target.I("team_id") != teamId) return Fail("notFound");
		bool leaving = target.I("user_id") == c.me && target.I("permission_id") != Leader;
		JObject mine = Ranked(c, teamId, Administrator);
		if (!leaving && (mine == null || target.I("permission_id") <= mine.I("permission_id"))) return Fail("notAllowed");
		db.T("team_subscriptions").Remove(target);
		return Ok();
	}
}
