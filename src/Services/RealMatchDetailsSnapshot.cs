/*
 * Immutable record of one match's number, teams, kickoff and venue, compared by value.
 */
using System;

namespace Mundial2026.Services;

public sealed record RealMatchDetailsSnapshot(int MatchNumber, string HomeTeam, string AwayTeam, DateTimeOffset KickoffUtc, string Venue);
