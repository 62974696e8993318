/*
 * Extracts the member a lambda body names, such as x => x.Name, and looks through one unary node
 * so that a conversion like x => (object)x.Id also resolves.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;

namespace Dratavo.Common.Extensions
{

	public static class ExpressionExtensions
	{
		public static MemberInfo GetMemberInfo(this LambdaExpression expr)
		{
			var memberExpr = expr.Body as MemberExpression;
			if (memberExpr != null)
			{
				return memberExpr.Member;
			}

			var unaryExpr = expr.Body as UnaryExpression;
			if (unaryExpr == null)
			{
				return null;
			}

			// Any other body shape gives null, which GetMemberName passes on.
			var unaryMemberExpr = unaryExpr.Operand as MemberExpression;
			if (unaryMemberExpr == null)
			{
				return null;
			}
			return unaryMemberExpr.Member;
		}

		public static String GetMemberName(this LambdaExpression expr)
		{
			var memberInfo = expr.GetMemberInfo();
			return (memberInfo == null) ? null : memberInfo.Name;
		}
	}
}
