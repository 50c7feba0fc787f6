/*
 * Passes only if every Facebook condition present in the evaluator params matches and the
 * inherited expression check also passes; a missing key imposes no condition.
 */
using gs.data;
using Kitty.DataModel;
using Kitty.Tracking;
using Newtonsoft.Json.Linq;

namespace Kitty.CustomerMessaging {
  public class CMEvaluatorFacebook : CMEvaluatorStateExpr {

    public const string IS_CONNECTED_KEY = "is-connected";
    public const string HAS_CONNECTED_KEY = "has-connected";

    public CMEvaluatorFacebook(CustomerMessageModel model) : base(model) {
    }
    public override bool Evaluate() {
      bool condition = true;

      if (model.Def.EvaluatorParams.ContainsKey(IS_CONNECTED_KEY)) {

        bool expected = model.Def.EvaluatorParams.Opt(IS_CONNECTED_KEY, false);
        bool current = Facebook.Unity.FB.IsLoggedIn;
        if (current != expected) {
          condition = false;
        }
      }

      if (model.Def.EvaluatorParams.ContainsKey(HAS_CONNECTED_KEY)) {
        bool expected = model.Def.EvaluatorParams.Opt(HAS_CONNECTED_KEY, false);
        // has-connected counts either a recorded "fb-connected" action or a current login, so a
        // player who connected once and then logged out still counts.
        bool searchActions= ActionTracker.GetTrackCount("fb-connected") > 0;
        bool current = searchActions || Facebook.Unity.FB.IsLoggedIn;
        if (current != expected) {
          condition = false;
        }
      }

      // The && skips the expression when a Facebook check has already failed.
      return condition && base.Evaluate();
    }
  }
}
