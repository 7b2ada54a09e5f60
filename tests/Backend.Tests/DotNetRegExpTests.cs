/*
 * Pins down how the regex wrapper must be used: set Pattern and the flags first, then call Init to
 * build the matcher, so Test, Replace and Execute use the settings from the last Init. The Init
 * helper below does that sequence for one pattern.
 */
using System;
using DotNetDependencies;
using NUnit.Framework;

namespace Backend.Tests {
  public class DotNetRegExpTests {

    static IDotNetRegExp Init(string pattern) {
      IDotNetRegExp re = new DotNetRegExp();
      re.Pattern = pattern;
      re.Init();
      return re;
    }

    [Test]
    public void The_three_flags_then_Test_Replace_and_the_matches() {
      IDotNetRegExp re = new DotNetRegExp();
      re.Pattern = "^a.B";
      // With Multiline, ^ also matches after each newline; with Singleline, the dot can match the
      // newline inside "A\nb"; with IgnoreCase, "A" matches the pattern's "a".
      re.Singleline = re.Multiline = re.IgnoreCase = true;
      re.Init();
      string input = "x\nA\nb\na-B";
      Assert.IsTrue(re.Test(input));
      Assert.AreEqual("x\n[A\nb]\n[a-B]", re.Replace(input, "[$0]"));
      IDotNetRegExpMatches matches = re.Execute(input);
      Assert.IsTrue(matches.MoveNext());
      Assert.AreEqual("A\nb", matches.CurrentValue);
      // Indexes count the newlines: "x\n" puts the first match at 2, and "x\nA\nb\n" puts the
      // second at 6.
      Assert.AreEqual(2, matches.CurrentIndex);
      Assert.IsTrue(matches.MoveNext());
      Assert.AreEqual("a-B", matches.CurrentValue);
      Assert.AreEqual(6, matches.CurrentIndex);
      Assert.IsFalse(matches.MoveNext());
    }

    [Test]
    public void Flags_take_effect_at_the_next_Init() {
      IDotNetRegExp re = Init("a");
      re.IgnoreCase = true;
      Assert.IsFalse(re.Test("A"));
      re.Init();
      Assert.IsTrue(re.Test("A"));
    }

    [Test]
    public void Nulls_become_empty_strings() {
      IDotNetRegExp re = Init(null);
      // A null pattern and null input act as empty strings, so the empty pattern matches once at
      // position 0 and Execute still yields a match.
      Assert.IsTrue(re.Test(null));
      Assert.AreEqual("x", re.Replace(null, "x"));
      Assert.AreEqual("a", re.Replace("a", null));
      Assert.IsTrue(re.Execute(null).MoveNext());
    }

    [Test]
    public void Calls_out_of_order_throw() {
      IDotNetRegExp re = new DotNetRegExp();
      // There is no matcher before Init, so Test throws NullReferenceException, and Init without a
      // Pattern throws ArgumentNullException. CurrentValue read before the first MoveNext throws
      // InvalidOperationException.
      Assert.Throws<NullReferenceException>(() => re.Test("a"));
      Assert.Throws<ArgumentNullException>(re.Init);
      IDotNetRegExpMatches matches = Init("a").Execute("a");
      Assert.Throws<InvalidOperationException>(() => matches.CurrentValue.ToString());
    }
  }
}
