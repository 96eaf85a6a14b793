using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Ixnovik.Helpers
{
    /// <summary>
    /// Builds an object with whichever public constructor accepts the given arguments.
    /// </summary>
    public static class Creator
    {
        public delegate object ObjectActivator(params object[] args);

        /// <summary>
        /// Compiles a delegate that unpacks args[i], casts it to the type of parameter i, and calls
        /// the constructor.
        /// </summary>
        private static ObjectActivator GetActivator
            (ConstructorInfo ctor)
        {
            Type type = ctor.DeclaringType;
            ParameterInfo[] paramsInfo = ctor.GetParameters();

            //create a single param of type object[]
            ParameterExpression param =
                Expression.Parameter(typeof(object[]), "args");

            Expression[] argsExp =
                new Expression[paramsInfo.Length];

            //pick each arg from the params array 
            //and create a typed expression of them
            for (int i = 0; i < paramsInfo.Length; i++)
            {
                // Too few arguments makes this index fail with IndexOutOfRangeException. A wrong
                // type fails at the cast. Both only happen when the delegate runs.
                Expression index = Expression.Constant(i);
                Type paramType = paramsInfo[i].ParameterType;

                Expression paramAccessorExp =
                    Expression.ArrayIndex(param, index);

                Expression paramCastExp =
                    Expression.Convert(paramAccessorExp, paramType);

                argsExp[i] = paramCastExp;
            }

            //make a NewExpression that calls the
            //ctor with the args we just created
            NewExpression newExp = Expression.New(ctor, argsExp);

            //create a lambda with the New
            //Expression as body and our param object[] as arg
            LambdaExpression lambda =
                Expression.Lambda(typeof(ObjectActivator), newExp, param);

            //compile it
            ObjectActivator compiled = (ObjectActivator)lambda.Compile();
            return compiled;
        }

        /// <summary>
        /// Constructors taking as many parameters as there are arguments are tried in reflection
        /// order, and the first that runs without throwing wins. An exception thrown inside a
        /// constructor also moves on to the next one. Gives null when none fit, and a delegate is
        /// compiled again on every call.
        /// </summary>
        public static object Create(TypeInfo info, params object[] args)
        {
            foreach (var ctor in info.GetConstructors())
            {
                if (ctor.GetParameters().Length != (args?.Length ?? 0))
                    continue;
                try
                {
                    return GetActivator(ctor).Invoke(args);
                }
                catch (Exception) { continue; }
            }
            return null;
        }
    }
}
