/*
 * Thin static forwarders over the System.Linq.Expressions.Expression factory methods. Each one
 * checks its required arguments through __ContractsRuntime.Requires, passing the condition's value
 * and its source text, then returns whatever the framework factory builds. Lambda, Invoke,
 * MemberInit and Condition run their checks directly. The other wrappers run theirs inside a guard
 * on the shared counter __ContractsRuntime.insideContractEvaluation, which raises the counter
 * around the checks and lowers it in a finally block. Once the counter is above 4 the guard skips
 * the checks entirely, but the forwarding call still happens at any depth.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
namespace System.Diagnostics.Contracts.Wrappers.System.Linq.Expressions {
  public static class Expression {
    /// <summary>
    /// Only body is checked; parameters is passed through as given, and any validation of it is
    /// left to the framework's Lambda.
    /// </summary>
    static internal  global::System.Linq.Expressions.Expression<TDelegate> Lambda<TDelegate>(global::System.Linq.Expressions.Expression body, IEnumerable<ParameterExpression> parameters) {
      __ContractsRuntime.Requires(body != null, null, "body != null");
      return global::System.Linq.Expressions.Expression.Lambda<TDelegate>(body, parameters);
    }

    /// <summary>
    /// arguments is a params array and is forwarded unchecked; only the expression being invoked
    /// must be non-null.
    /// </summary>
    static internal  global::System.Linq.Expressions.InvocationExpression Invoke(global::System.Linq.Expressions.Expression expression, params global::System.Linq.Expressions.Expression[] arguments) {
      __ContractsRuntime.Requires(expression != null, null, "expression != null");
      return global::System.Linq.Expressions.Expression.Invoke(expression, arguments);
    }

    static internal  MemberAssignment Bind(MemberInfo member, global::System.Linq.Expressions.Expression expression) {
      // The checks run only while the counter is 0 through 4; at 5 or more the block is skipped
      // and the call goes straight to the framework Bind.
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          // Raising the counter before the checks marks that contract evaluation is under way for
          // anything those checks reach, and the finally below restores it even if a check exits
          // by an exception.
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(member != null, null, "member != null");
          __ContractsRuntime.Requires(expression != null, null, "expression != null");
        } finally {
          // Decrementing in finally keeps the counter balanced; without it a failed check would
          // leave the count raised, and later calls would eventually skip their checks.
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
      return global::System.Linq.Expressions.Expression.Bind(member, expression);
    }

    static internal  UnaryExpression Convert(global::System.Linq.Expressions.Expression expression, Type type) {
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(expression != null, null, "expression != null");
          __ContractsRuntime.Requires(type != null, null, "type != null");
        } finally {
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
      return global::System.Linq.Expressions.Expression.Convert(expression, type);
    }

    static internal  UnaryExpression TypeAs(global::System.Linq.Expressions.Expression expression, Type type) {
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(expression != null, null, "expression != null");
          __ContractsRuntime.Requires(type != null, null, "type != null");
        } finally {
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
     return global::System.Linq.Expressions.Expression.TypeAs(expression, type);
    }

    /// <summary>
    /// Both the new-expression and the bindings sequence must be non-null; the individual bindings
    /// are not checked here.
    /// </summary>
    static internal  MemberInitExpression MemberInit(NewExpression newExpression, IEnumerable<MemberBinding> bindings) {
      __ContractsRuntime.Requires(newExpression != null, null, "newExpression != null");
      __ContractsRuntime.Requires(bindings != null, null, "bindings != null");
     return global::System.Linq.Expressions.Expression.MemberInit(newExpression, bindings);
    }

    static internal  NewExpression New(Type type) {
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(type != null, null, "type != null");
        } finally {
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
      return global::System.Linq.Expressions.Expression.New(type);
    }

    /// <summary>
    /// Same check as the IEnumerable overload above; this one takes the parameters as a params
    /// array.
    /// </summary>
    static internal  global::System.Linq.Expressions.Expression<TDelegate> Lambda<TDelegate>(global::System.Linq.Expressions.Expression body, params ParameterExpression[] parameters) {
      __ContractsRuntime.Requires(body != null, null, "body != null");
      return global::System.Linq.Expressions.Expression.Lambda<TDelegate>(body, parameters);
    }

    /// <summary>
    /// name is not checked, so a null name reaches the framework Parameter unchanged.
    /// </summary>
    static internal  ParameterExpression Parameter(Type type, string name) {
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(type != null, null, "type != null");
        } finally {
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
      return global::System.Linq.Expressions.Expression.Parameter(type, name);
    }

    /// <summary>
    /// instance is not checked, since the framework Call accepts a null instance for a static
    /// method.
    /// </summary>
    static internal  MethodCallExpression Call(global::System.Linq.Expressions.Expression instance, MethodInfo method,
                                              params global::System.Linq.Expressions.Expression[] arguments) {
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(method != null, null, "method != null");
        } finally {
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
      return global::System.Linq.Expressions.Expression.Call(instance, method, arguments);
    }

    /// <summary>
    /// expression may likewise be null when propertyAccessor belongs to a static property; only the
    /// accessor is required.
    /// </summary>
    static internal  MemberExpression Property(global::System.Linq.Expressions.Expression expression, MethodInfo propertyAccessor) {
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(propertyAccessor != null, null, "propertyAccessor != null");
        } finally {
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
      return global::System.Linq.Expressions.Expression.Property(expression, propertyAccessor);
    }

    /// <summary>
    /// All three parts are checked unconditionally, outside the counter guard.
    /// </summary>
    static internal  ConditionalExpression Condition(global::System.Linq.Expressions.Expression test, global::System.Linq.Expressions.Expression ifTrue,
                                                     global::System.Linq.Expressions.Expression ifFalse) {
      __ContractsRuntime.Requires(test != null, null, "test != null");
      __ContractsRuntime.Requires(ifTrue != null, null, "ifTrue != null");
      __ContractsRuntime.Requires(ifFalse != null, null, "ifFalse != null");
      return global::System.Linq.Expressions.Expression.Condition(test, ifTrue, ifFalse);
    }

    /// <summary>
    /// value may be null; only the target type is required.
    /// </summary>
    static internal  ConstantExpression Constant(object value, Type type) {
      if (__ContractsRuntime.insideContractEvaluation <= 4) {
        try {
          __ContractsRuntime.insideContractEvaluation++;
          __ContractsRuntime.Requires(type != null, null, "type != null");
        } finally {
          __ContractsRuntime.insideContractEvaluation--;
        }
      }
      return global::System.Linq.Expressions.Expression.Constant(value, type);
    }
  }
}
