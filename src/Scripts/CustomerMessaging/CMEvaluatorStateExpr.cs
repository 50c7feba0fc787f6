/*
 * Passes when there is no "expr" param. Otherwise it parses the expression against the current
 * KittyDataManager.State and passes only if the lower-cased result is "true".
 */
using gs.data;
using gs.eval.parser;
using Kitty.DataModel;
using Kitty.Managers;
using Newtonsoft.Json.Linq;

namespace Kitty.CustomerMessaging {
  public class CMEvaluatorStateExpr : BaseCMEvaluator {

    public const string EXPR_KEY = "expr";

    public CMEvaluatorStateExpr(CustomerMessageModel model) : base(model) {
    }

    public override bool Evaluate() {

      if (!model.Def.EvaluatorParams.ContainsKey(EXPR_KEY)) {
        return true;
      }
      string exprStr = model.Def.EvaluatorParams.Opt<string>(EXPR_KEY, null);

      return RunExpression(exprStr);
    }


    protected bool RunExpression(string exprStr) {
      // An empty expression or missing state fails, unlike a missing key, which passes.
      if (!string.IsNullOrEmpty(exprStr) && KittyDataManager.State != null) {
        ExpressionParser parser = new ExpressionParser(exprStr, KittyDataManager.State);
        return parser.parse().ToLower() == "true";
      }
      return false;
    }
  }
}
