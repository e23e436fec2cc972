/*
 * Parses a tab-separated list of "type:value" claims, reads single claims and the granted scope,
 * and checks a requested scope against it. It then shows a claim tied to the "admin" scope staying
 * hidden for a "profile" request, and derives a scope from a token's claims. Finally it writes the
 * claims through System.Text.Json and Newtonsoft.Json and reads them back.
 */
using System;
using System.Collections.Immutable;
using Quanotra.Auth;

var claims = Claims.Parse("sub:42\tmail:a@b.c\tscope:openid profile");
Console.WriteLine($"sub = {claims.GetClaim("sub")}, mail = {claims.GetClaim("mail")}");

var granted = claims.GetScope();
var requested = ResourceScope.FromScope("profile");
Console.WriteLine($"'{granted}' contains '{requested}': {granted.Contains(requested)}");

var scoped = new ScopedClaims(ImmutableList.Create(
	new ScopedClaim(new Claim("mail", "public@b.c"), ResourceScope.Empty),
	new ScopedClaim(new Claim("role", "admin"), ResourceScope.FromScope("admin"))));
// The role claim needs the "admin" scope, which "profile" lacks, so the lookup yields null and
// "(hidden)" is printed; the next line's "admin profile" request reveals it.
Console.WriteLine($"role for 'profile': {scoped.Claims.GetClaim("role", requested) ?? "(hidden)"}");
Console.WriteLine($"role for 'admin profile': {scoped.Claims.GetClaim("role", ResourceScope.FromScope("admin profile"))}");

var token = new WebToken(claims);
Console.WriteLine($"token scope: {ResourceScope.FromScope(token)}");

var json = System.Text.Json.JsonSerializer.Serialize(new { Claims = claims, Scope = granted });
Console.WriteLine($"System.Text.Json: {json}");
var back = Newtonsoft.Json.JsonConvert.DeserializeObject<Claims>(Newtonsoft.Json.JsonConvert.SerializeObject(claims));
// Claims.ToString joins the claims with tabs, so they are swapped for spaces to print on one line.
Console.WriteLine($"Newtonsoft.Json round trip: {back.ToString().Replace('\t', ' ')}");
// Scope equality compares the token sets, so the string read back equals the scope parsed from the
// claims.
Console.WriteLine($"scope read back: {System.Text.Json.JsonSerializer.Deserialize<ResourceScope>("\"openid profile\"").Equals(granted)}");
