/*
 * Holds a customer message model for subclasses whose Evaluate returns a pass or fail.
 */
using Kitty.DataModel;

namespace Kitty.CustomerMessaging {
  public abstract class BaseCMEvaluator {
    protected CustomerMessageModel model;
    public abstract bool Evaluate();
    public BaseCMEvaluator(CustomerMessageModel model) {
      this.model = model;
    }
  }
}
