// Stand-in for the EntityFramework6.Npgsql package (EF6 provider for PostgreSQL), because the package
// registry here does not serve it. Turns EF command trees (queries, insert, update, delete) into
// PostgreSQL SQL. Every relational node becomes one SELECT; a node is folded into the SELECT of its
// input when that keeps the meaning, otherwise the input is wrapped as a derived table.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Npgsql
{
    internal sealed class NpgsqlSqlGenerator
    {
        /// <summary>What a variable stands for: columns of one table alias, or the members of a join.</summary>
        private abstract class Sym { }

        private sealed class TableSym : Sym
        {
            public string Alias; // null: columns unqualified (insert/update/delete)
            public List<string> Props;
            public Dictionary<string, string> Columns;

            public TableSym(string alias, IEnumerable<string> props, Dictionary<string, string> columns = null)
            {
                Alias = alias;
                Props = props.ToList();
                Columns = columns ?? Props.ToDictionary(p => p, p => p);
            }
        }

        private sealed class JoinSym : Sym
        {
            public readonly List<KeyValuePair<string, Sym>> Members = new List<KeyValuePair<string, Sym>>();
        }

        /// <summary>One SELECT under construction. Select == null means all columns of FromSym.</summary>
        private sealed class Stmt
        {
            public string From;
            public Sym FromSym;
            public List<string> Select;
            public List<string> Names;
            public string Where, GroupBy, OrderBy, Limit, Offset;
            public bool Distinct;
            public string SetOp; // a whole UNION ALL / EXCEPT / INTERSECT query
            public List<string> SetOpNames;
        }

        private readonly bool _inlineValues;
        private bool _dml;
        private readonly HashSet<string> _aliases = new HashSet<string>();
        private readonly List<KeyValuePair<string, Sym>> _scope = new List<KeyValuePair<string, Sym>>();

        /// <summary>Parameters made for the constants of the tree.</summary>
        public readonly List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();

        /// <param name="inlineValues">Write constants as SQL literals (migration scripts have no parameters).</param>
        public NpgsqlSqlGenerator(bool inlineValues)
        {
            _inlineValues = inlineValues;
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Query(query.Query);
                case DbInsertCommandTree insert:
                    return Insert(insert);
                case DbUpdateCommandTree update:
                    return Update(update);
                case DbDeleteCommandTree delete:
                    return Delete(delete);
                default:
                    throw new NotSupportedException("Command tree not supported: " + tree.CommandTreeKind);
            }
        }

        #region Insert, update, delete

        private string Insert(DbInsertCommandTree tree)
        {
            _dml = true;
            EntitySet set = BindTarget(tree.Target);
            var sql = new StringBuilder("INSERT INTO ").Append(Table(set));
            if (tree.SetClauses.Count == 0)
            {
                sql.Append(" DEFAULT VALUES");
            }
            else
            {
                IEnumerable<DbSetClause> clauses = tree.SetClauses.Cast<DbSetClause>();
                sql.Append(" (").Append(string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))))
                   .Append(") VALUES (").Append(string.Join(", ", clauses.Select(c => Scalar(c.Value)))).Append(")");
            }
            return sql.Append(Returning(tree.Returning)).ToString();
        }

        private string Update(DbUpdateCommandTree tree)
        {
            _dml = true;
            EntitySet set = BindTarget(tree.Target);
            var sql = new StringBuilder("UPDATE ").Append(Table(set)).Append(" SET ");
            if (tree.SetClauses.Count == 0)
            {
                // Nothing to change, but EF still wants the row counted: a no-op assignment.
                string key = Quote(set.ElementType.KeyMembers[0].Name);
                sql.Append(key).Append(" = ").Append(key);
            }
            else
            {
                sql.Append(string.Join(", ", tree.SetClauses.Cast<DbSetClause>().Select(c =>
                    Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value))));
            }
            sql.Append(" WHERE ").Append(Scalar(tree.Predicate));
            return sql.Append(Returning(tree.Returning)).ToString();
        }

        private string Delete(DbDeleteCommandTree tree)
        {
            _dml = true;
            EntitySet set = BindTarget(tree.Target);
            return "DELETE FROM " + Table(set) + " WHERE " + Scalar(tree.Predicate);
        }

        private EntitySet BindTarget(DbExpressionBinding target)
        {
            EntitySet set = (EntitySet)((DbScanExpression)target.Expression).Target;
            _scope.Add(new KeyValuePair<string, Sym>(target.VariableName, new TableSym(null, set.ElementType.Properties.Select(p => p.Name))));
            return set;
        }

        private string Returning(DbExpression returning)
        {
            if (returning == null) return string.Empty;
            var row = (DbNewInstanceExpression)returning;
            var props = ((RowType)row.ResultType.EdmType).Properties;
            return " RETURNING " + string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(props[i].Name)));
        }

        private static string Table(EntitySetBase set)
        {
            if (set is EntitySet entitySet && entitySet.DefiningQuery != null)
            {
                throw new NotSupportedException("Entity sets with a defining query are not supported.");
            }
            var es = (EntitySet)set;
            return Quote(es.Schema ?? "dbo") + "." + Quote(es.Table ?? es.Name);
        }

        #endregion

        #region Queries

        private string Query(DbExpression query)
        {
            if (!(query.ResultType.EdmType is CollectionType))
            {
                return "SELECT " + Scalar(query) + " AS \"C1\"";
            }
            return ToSql(Relational(query, "Extent"), null, out _, out _);
        }

        private string NewAlias(string hint)
        {
            string alias = hint;
            for (int i = 1; !_aliases.Add(alias); i++)
            {
                alias = hint + "_" + i;
            }
            return alias;
        }

        private void Push(string variable, Sym sym)
        {
            _scope.Add(new KeyValuePair<string, Sym>(variable, sym));
        }

        private void Pop(int count = 1)
        {
            _scope.RemoveRange(_scope.Count - count, count);
        }

        private Sym Lookup(string variable)
        {
            for (int i = _scope.Count - 1; i >= 0; i--)
            {
                if (_scope[i].Key == variable) return _scope[i].Value;
            }
            throw new InvalidOperationException("Unknown variable " + variable);
        }

        private static bool IsPlain(Stmt s)
        {
            return s.SetOp == null && s.Select == null && s.Limit == null && s.Offset == null && !s.Distinct && s.GroupBy == null;
        }

        private static bool IsPureFrom(Stmt s)
        {
            return IsPlain(s) && s.Where == null && s.OrderBy == null;
        }

        private static bool CanProject(Stmt s)
        {
            return s.SetOp == null && s.Select == null && !s.Distinct && s.GroupBy == null;
        }

        /// <summary>
        /// The statement for a binding's input: folded in when allowed, otherwise wrapped. The
        /// variable is pushed on the scope; the caller pops it.
        /// </summary>
        private Stmt Input(DbExpressionBinding binding, Func<Stmt, bool> canFold)
        {
            Stmt s = Relational(binding.Expression, binding.VariableName);
            if (!canFold(s)) s = Wrap(s, binding.VariableName);
            Push(binding.VariableName, s.FromSym);
            return s;
        }

        private Stmt Wrap(Stmt s, string hint)
        {
            string alias = NewAlias(hint);
            string sql = ToSql(s, alias, out Sym sym, out _);
            return new Stmt { From = "(" + sql + ") AS " + Quote(alias), FromSym = sym };
        }

        /// <summary>
        /// The SQL of a statement, with the symbol through which its columns are read when it is
        /// given the alias <paramref name="alias"/>.
        /// </summary>
        private string ToSql(Stmt s, string alias, out Sym sym, out List<string> names)
        {
            if (s.SetOp != null)
            {
                names = s.SetOpNames;
                sym = new TableSym(alias, names);
                return s.SetOp;
            }
            List<string> select;
            if (s.Select != null)
            {
                select = s.Select;
                names = s.Names;
                sym = new TableSym(alias, names);
            }
            else
            {
                select = new List<string>();
                names = new List<string>();
                sym = Flatten(s.FromSym, select, names, alias);
            }
            List<string> columnNames = names;
            var sql = new StringBuilder("SELECT ");
            if (s.Distinct) sql.Append("DISTINCT ");
            sql.Append(string.Join(", ", select.Select((c, i) => c + " AS " + Quote(columnNames[i]))));
            if (s.From != null) sql.Append(" FROM ").Append(s.From);
            if (s.Where != null) sql.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null) sql.Append(" GROUP BY ").Append(s.GroupBy);
            if (s.OrderBy != null) sql.Append(" ORDER BY ").Append(s.OrderBy);
            if (s.Limit != null) sql.Append(" LIMIT ").Append(s.Limit);
            if (s.Offset != null) sql.Append(" OFFSET ").Append(s.Offset);
            return sql.ToString();
        }

        /// <summary>Lists every column behind a symbol under a unique name.</summary>
        private Sym Flatten(Sym sym, List<string> select, List<string> names, string alias)
        {
            if (sym is TableSym table)
            {
                var columns = new Dictionary<string, string>();
                foreach (string prop in table.Props)
                {
                    string name = prop;
                    for (int i = 1; names.Contains(name); i++) name = prop + i;
                    select.Add(Column(table, prop));
                    names.Add(name);
                    columns[prop] = name;
                }
                return new TableSym(alias, table.Props, columns);
            }
            var result = new JoinSym();
            foreach (KeyValuePair<string, Sym> member in ((JoinSym)sym).Members)
            {
                result.Members.Add(new KeyValuePair<string, Sym>(member.Key, Flatten(member.Value, select, names, alias)));
            }
            return result;
        }

        private static string Column(TableSym table, string prop)
        {
            string column = Quote(table.Columns[prop]);
            return table.Alias == null ? column : Quote(table.Alias) + "." + column;
        }

        private static List<string> RowNames(TypeUsage collectionType)
        {
            EdmType element = ((CollectionType)collectionType.EdmType).TypeUsage.EdmType;
            return element is RowType row ? row.Properties.Select(p => p.Name).ToList() : new List<string> { "X" };
        }

        private Stmt Relational(DbExpression e, string hint)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                {
                    EntitySetBase set = ((DbScanExpression)e).Target;
                    string alias = NewAlias(hint);
                    return new Stmt { From = Table(set) + " AS " + Quote(alias), FromSym = new TableSym(alias, set.ElementType.Members.Select(m => m.Name)) };
                }
                case DbExpressionKind.Filter:
                {
                    var filter = (DbFilterExpression)e;
                    Stmt s = Input(filter.Input, IsPlain);
                    string predicate = Scalar(filter.Predicate);
                    Pop();
                    s.Where = s.Where == null ? predicate : s.Where + " AND " + predicate;
                    return s;
                }
                case DbExpressionKind.Project:
                {
                    var project = (DbProjectExpression)e;
                    Stmt s = Input(project.Input, CanProject);
                    if (project.Projection is DbNewInstanceExpression row && row.ResultType.EdmType is RowType rowType)
                    {
                        s.Select = row.Arguments.Select(Scalar).ToList();
                        s.Names = rowType.Properties.Select(p => p.Name).ToList();
                    }
                    else if (!(project.Projection is DbVariableReferenceExpression v && v.VariableName == project.Input.VariableName))
                    {
                        s.Select = new List<string> { Scalar(project.Projection) };
                        s.Names = new List<string> { "X" };
                    }
                    Pop();
                    return s;
                }
                case DbExpressionKind.Sort:
                {
                    var sort = (DbSortExpression)e;
                    Stmt s = Input(sort.Input, IsPlain);
                    s.OrderBy = OrderBy(sort.SortOrder);
                    Pop();
                    return s;
                }
                case DbExpressionKind.Skip:
                {
                    var skip = (DbSkipExpression)e;
                    Stmt s = Input(skip.Input, IsPlain);
                    s.OrderBy = OrderBy(skip.SortOrder);
                    s.Offset = Scalar(skip.Count);
                    Pop();
                    return s;
                }
                case DbExpressionKind.Limit:
                {
                    var limit = (DbLimitExpression)e;
                    if (limit.WithTies) throw new NotSupportedException("LIMIT WITH TIES is not supported.");
                    Stmt s = Relational(limit.Argument, hint);
                    if (s.SetOp != null || s.Limit != null) s = Wrap(s, hint);
                    s.Limit = Scalar(limit.Limit);
                    return s;
                }
                case DbExpressionKind.Distinct:
                {
                    Stmt s = Relational(((DbDistinctExpression)e).Argument, hint);
                    if (s.SetOp != null || s.Distinct || s.Limit != null || s.Offset != null || s.OrderBy != null) s = Wrap(s, hint);
                    if (s.Select == null)
                    {
                        s.Select = new List<string>();
                        s.Names = new List<string>();
                        Flatten(s.FromSym, s.Select, s.Names, null);
                    }
                    s.Distinct = true;
                    return s;
                }
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                case DbExpressionKind.FullOuterJoin:
                {
                    var join = (DbJoinExpression)e;
                    Stmt left = Input(join.Left, IsPureFrom);
                    Stmt right = Input(join.Right, IsPureFrom);
                    string condition = Scalar(join.JoinCondition);
                    Pop(2);
                    string keyword = e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                        : e.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
                    return Joined(left.From + keyword + JoinOperand(right) + " ON " + condition,
                        join.Left.VariableName, left.FromSym, join.Right.VariableName, right.FromSym);
                }
                case DbExpressionKind.CrossJoin:
                {
                    var join = (DbCrossJoinExpression)e;
                    var result = new Stmt { FromSym = new JoinSym() };
                    foreach (DbExpressionBinding input in join.Inputs)
                    {
                        Stmt s = Input(input, IsPureFrom);
                        Pop();
                        result.From = result.From == null ? s.From : result.From + " CROSS JOIN " + JoinOperand(s);
                        ((JoinSym)result.FromSym).Members.Add(new KeyValuePair<string, Sym>(input.VariableName, s.FromSym));
                    }
                    return result;
                }
                case DbExpressionKind.CrossApply:
                case DbExpressionKind.OuterApply:
                {
                    var apply = (DbApplyExpression)e;
                    Stmt input = Input(apply.Input, IsPureFrom);
                    Stmt applied = Wrap(Relational(apply.Apply.Expression, apply.Apply.VariableName), apply.Apply.VariableName);
                    Pop();
                    string from = e.ExpressionKind == DbExpressionKind.CrossApply
                        ? input.From + " CROSS JOIN LATERAL " + applied.From
                        : input.From + " LEFT OUTER JOIN LATERAL " + applied.From + " ON TRUE";
                    return Joined(from, apply.Input.VariableName, input.FromSym, apply.Apply.VariableName, applied.FromSym);
                }
                case DbExpressionKind.UnionAll:
                case DbExpressionKind.Except:
                case DbExpressionKind.Intersect:
                {
                    var binary = (DbBinaryExpression)e;
                    string left = ToSql(Relational(binary.Left, hint), null, out _, out List<string> names);
                    string right = ToSql(Relational(binary.Right, hint), null, out _, out _);
                    string op = e.ExpressionKind == DbExpressionKind.UnionAll ? " UNION ALL " : e.ExpressionKind == DbExpressionKind.Except ? " EXCEPT " : " INTERSECT ";
                    return new Stmt { SetOp = "(" + left + ")" + op + "(" + right + ")", SetOpNames = names };
                }
                case DbExpressionKind.NewInstance:
                {
                    // A collection written out in the query, e.g. the single-row table.
                    var collection = (DbNewInstanceExpression)e;
                    List<string> names = RowNames(e.ResultType);
                    var rows = collection.Arguments.Select(row => "SELECT " + (row is DbNewInstanceExpression r && r.ResultType.EdmType is RowType
                        ? string.Join(", ", r.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(names[i])))
                        : Scalar(row) + " AS " + Quote(names[0])));
                    string alias = NewAlias(hint);
                    return new Stmt { From = "(" + string.Join(" UNION ALL ", rows) + ") AS " + Quote(alias), FromSym = new TableSym(alias, names) };
                }
                default:
                    throw new NotSupportedException("Query expression not supported: " + e.ExpressionKind);
            }
        }

        private static string JoinOperand(Stmt s)
        {
            return s.FromSym is JoinSym ? "(" + s.From + ")" : s.From;
        }

        private static Stmt Joined(string from, string leftName, Sym left, string rightName, Sym right)
        {
            var sym = new JoinSym();
            sym.Members.Add(new KeyValuePair<string, Sym>(leftName, left));
            sym.Members.Add(new KeyValuePair<string, Sym>(rightName, right));
            return new Stmt { From = from, FromSym = sym };
        }

        private Stmt GroupBy(DbGroupByExpression group)
        {
            Stmt s = Relational(group.Input.Expression, group.Input.VariableName);
            if (!IsPlain(s) || s.OrderBy != null) s = Wrap(s, group.Input.VariableName);
            Push(group.Input.VariableName, s.FromSym);
            Push(group.Input.GroupVariableName, s.FromSym);
            List<string> keys = group.Keys.Select(Key).ToList();
            s.Select = keys.Concat(group.Aggregates.Select(Aggregate)).ToList();
            s.Names = RowNames(group.ResultType);
            s.GroupBy = keys.Count > 0 ? string.Join(", ", keys) : null;
            Pop(2);
            return s;
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            if (function == null) throw new NotSupportedException("Aggregate not supported: " + aggregate.GetType().Name);
            string name = function.Function.Name;
            string call = (name == "BigCount" ? "count" : name.ToLowerInvariant()) + "(" + (function.Distinct ? "DISTINCT " : "")
                + string.Join(", ", function.Arguments.Select(Scalar)) + ")";
            // PostgreSQL widens count, sum and avg; give back the type EF expects.
            return name == "Max" || name == "Min" ? call : "CAST(" + call + " AS " + StoreTypeName(function.ResultType) + ")";
        }

        private string OrderBy(IList<DbSortClause> keys)
        {
            return string.Join(", ", keys.Select(k => Key(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));
        }

        /// <summary>A sort or group key; a bare number there would mean a column position.</summary>
        private string Key(DbExpression e)
        {
            return e.ExpressionKind == DbExpressionKind.Constant ? "CAST(" + Scalar(e) + " AS " + StoreTypeName(e.ResultType) + ")" : Scalar(e);
        }

        private string Subquery(DbExpression e)
        {
            return ToSql(Relational(e, "Sub"), null, out _, out _);
        }

        #endregion

        #region Scalar expressions

        private object Resolve(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression variable:
                    return Lookup(variable.VariableName);
                case DbPropertyExpression property:
                {
                    string name = property.Property.Name;
                    if (property.Instance is DbNewInstanceExpression row)
                    {
                        var props = ((RowType)row.ResultType.EdmType).Properties;
                        return Scalar(row.Arguments[props.IndexOf(props[name])]);
                    }
                    object instance = Resolve(property.Instance);
                    if (instance is JoinSym join) return join.Members.First(m => m.Key == name).Value;
                    if (instance is TableSym table) return Column(table, name);
                    throw new NotSupportedException("Property " + name + " of a computed value is not supported.");
                }
                default:
                    return Scalar(e);
            }
        }

        private string Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    return Constant((DbConstantExpression)e);
                case DbExpressionKind.Null:
                    return "CAST(NULL AS " + StoreTypeName(e.ResultType) + ")";
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Property:
                case DbExpressionKind.VariableReference:
                {
                    object resolved = Resolve(e);
                    if (resolved is string sql) return sql;
                    if (resolved is TableSym table && table.Props.Count == 1) return Column(table, table.Props[0]);
                    throw new NotSupportedException("A whole row cannot be used as a value here.");
                }
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.NotEquals: return Binary(e, " <> ");
                case DbExpressionKind.GreaterThan: return Binary(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.LessThan: return Binary(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Or: return Binary(e, " OR ");
                case DbExpressionKind.Plus: return Binary(e, " + ");
                case DbExpressionKind.Minus: return Binary(e, " - ");
                case DbExpressionKind.Multiply: return Binary(e, " * ");
                case DbExpressionKind.Divide: return Binary(e, " / ");
                case DbExpressionKind.Modulo: return Binary(e, " % ");
                case DbExpressionKind.UnaryMinus:
                    return "(-" + Scalar(((DbArithmeticExpression)e).Arguments[0]) + ")";
                case DbExpressionKind.Not:
                    return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.IsEmpty:
                    return "(NOT EXISTS (" + Subquery(((DbIsEmptyExpression)e).Argument) + "))";
                case DbExpressionKind.Element:
                    return "(" + Subquery(((DbElementExpression)e).Argument) + ")";
                case DbExpressionKind.Cast:
                    return "CAST(" + Scalar(((DbCastExpression)e).Argument) + " AS " + StoreTypeName(e.ResultType) + ")";
                case DbExpressionKind.Case:
                {
                    var c = (DbCaseExpression)e;
                    var sql = new StringBuilder("CASE");
                    for (int i = 0; i < c.When.Count; i++)
                    {
                        sql.Append(" WHEN ").Append(Scalar(c.When[i])).Append(" THEN ").Append(Scalar(c.Then[i]));
                    }
                    return sql.Append(" ELSE ").Append(Scalar(c.Else)).Append(" END").ToString();
                }
                case DbExpressionKind.In:
                {
                    var @in = (DbInExpression)e;
                    if (@in.List.Count == 0) return "FALSE";
                    return "(" + Scalar(@in.Item) + " IN (" + string.Join(", ", @in.List.Select(Scalar)) + "))";
                }
                case DbExpressionKind.Like:
                {
                    var like = (DbLikeExpression)e;
                    string escape = like.Escape.ExpressionKind == DbExpressionKind.Null ? "" : " ESCAPE " + Scalar(like.Escape);
                    return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern) + escape + ")";
                }
                case DbExpressionKind.Function:
                    return Function((DbFunctionExpression)e);
                default:
                    throw new NotSupportedException("Expression not supported: " + e.ExpressionKind);
            }
        }

        private string Binary(DbExpression e, string op)
        {
            DbExpression left, right;
            if (e is DbBinaryExpression binary)
            {
                left = binary.Left;
                right = binary.Right;
            }
            else
            {
                var arithmetic = (DbArithmeticExpression)e;
                left = arithmetic.Arguments[0];
                right = arithmetic.Arguments[1];
            }
            return "(" + Scalar(left) + op + Scalar(right) + ")";
        }

        private string Function(DbFunctionExpression f)
        {
            List<string> a = f.Arguments.Select(Scalar).ToList();
            if (f.Function.NamespaceName != "Edm")
            {
                return f.Function.Name + "(" + string.Join(", ", a) + ")";
            }
            switch (f.Function.Name)
            {
                case "Year":
                case "Month":
                case "Day":
                case "Hour":
                case "Minute":
                    return "CAST(date_part('" + f.Function.Name.ToLowerInvariant() + "', " + a[0] + ") AS int4)";
                case "Second":
                    return "CAST(floor(date_part('second', " + a[0] + ")) AS int4)";
                case "AddYears": return "(" + a[0] + " + make_interval(years => " + a[1] + "))";
                case "AddMonths": return "(" + a[0] + " + make_interval(months => " + a[1] + "))";
                case "AddDays": return "(" + a[0] + " + make_interval(days => " + a[1] + "))";
                case "AddHours": return "(" + a[0] + " + make_interval(hours => " + a[1] + "))";
                case "AddMinutes": return "(" + a[0] + " + make_interval(mins => " + a[1] + "))";
                case "AddSeconds": return "(" + a[0] + " + make_interval(secs => " + a[1] + "))";
                case "TruncateTime": return "date_trunc('day', " + a[0] + ")";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(left(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "EndsWith": return "(right(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                case "Length": return "char_length(" + a[0] + ")";
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Substring": return "substr(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Trim": return "btrim(" + a[0] + ")";
                case "ToLower":
                case "ToUpper":
                case "LTrim":
                case "RTrim":
                case "Replace":
                case "Left":
                case "Right":
                case "Reverse":
                case "Abs":
                case "Floor":
                case "Round":
                case "Power":
                    return (f.Function.Name == "ToLower" ? "lower" : f.Function.Name == "ToUpper" ? "upper" : f.Function.Name.ToLowerInvariant())
                        + "(" + string.Join(", ", a) + ")";
                case "Ceiling": return "ceil(" + a[0] + ")";
                case "Truncate": return "trunc(" + string.Join(", ", a) + ")";
                case "NewGuid": return "gen_random_uuid()";
                // Any Edm function not named above throws, while the package translates a wider
                // set of canonical functions.
                default:
                    throw new NotSupportedException("Function not supported: Edm." + f.Function.Name);
            }
        }

        private string Constant(DbConstantExpression c)
        {
            object value = c.Value;
            PrimitiveTypeKind kind = ((PrimitiveType)c.ResultType.EdmType).PrimitiveTypeKind;
            if (_inlineValues) return Literal(value, kind);
            if (!_dml)
            {
                switch (value)
                {
                    case bool b: return b ? "TRUE" : "FALSE";
                    case int i: return i < 0 ? "(" + i.ToString(CultureInfo.InvariantCulture) + ")" : i.ToString(CultureInfo.InvariantCulture);
                    case short _:
                    case byte _:
                    case sbyte _:
                    case long _:
                        return "CAST(" + Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture) + " AS " + StoreTypeName(c.ResultType) + ")";
                }
            }
            string name = "p__c" + Parameters.Count;
            Parameters.Add(NpgsqlServices.CreateParameter(name, c.ResultType, value));
            return "@" + name;
        }

        /// <summary>A value written into the SQL text; only for migration scripts, which take no parameters.</summary>
        private static string Literal(object value, PrimitiveTypeKind kind)
        {
            switch (value)
            {
                case null: return "NULL";
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case Guid g: return "'" + g.ToString("D") + "'::uuid";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'::timestamp";
                case DateTimeOffset d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture) + "'::timestamptz";
                case byte[] bytes: return "decode('" + BitConverter.ToString(bytes).Replace("-", "") + "', 'hex')";
                case IFormattable number: return "CAST(" + number.ToString(null, CultureInfo.InvariantCulture) + " AS " + StoreTypeName(kind) + ")";
                default: throw new NotSupportedException("Literal not supported: " + value.GetType());
            }
        }

        internal static string StoreTypeName(TypeUsage type)
        {
            return StoreTypeName(((PrimitiveType)type.EdmType).PrimitiveTypeKind);
        }

        internal static string StoreTypeName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.Boolean: return "boolean";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.String: return "text";
                default: throw new NotSupportedException("No PostgreSQL type for " + kind);
            }
        }

        #endregion
    }
}
