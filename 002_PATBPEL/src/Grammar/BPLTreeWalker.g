tree grammar BPLTreeWalker;

options
{
	language=CSharp3;
	tokenVocab=BPLTree;
	ASTLabelType=CommonTree;
}

@namespace { PAT.BPEL }

@header
{
using PAT.BPEL.Assertions;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.@base;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Ultility;
}

@members
{
	public Specification Spec;
	public List<string> GlobalVarNames;
	public List<string> GlobalConstNames;
	public List<string> GlobalRecordNames;
	public List<string> ChannelNames;
	public List<string> LTLStatePropertyNames;
	public List<string> DefinitionNames;
	public bool IsParameterized;
	public bool HasArbitraryProcess;
	public Dictionary<string, Expression> ConstantDatabase = new Dictionary<string, Expression>();

	DefinitionRef Ref(CommonTree name)
	{
		if (!Spec.DefinitionDatabase.ContainsKey(name.Text))
		{
			throw new ParsingException("line " + name.Line + ":" + name.CharPositionInLine + " Process " + name.Text + " is not defined.");
		}
		return new DefinitionRef(name.Text, Spec);
	}

	void AddAssertion(AssertionBase assertion)
	{
		Spec.AssertionDatabase.Add(assertion.ToString(), assertion);
	}

	public override void ReportError(RecognitionException e)
	{
		throw new ParsingException(GetErrorHeader(e) + " " + GetErrorMessage(e, TokenNames));
	}
}

public program[string options]
	:	statement*
	;

statement
@init { List<BProcess> processes = new List<BProcess>(); }
	:	^('#define' ID e=expression)
		{
			if ($e.value is ExpressionValue) ConstantDatabase.Add($ID.text, $e.value);
			else Spec.DeclarationDatabase.Add($ID.text, $e.value);
		}
	|	^('var' ID v=.) { Spec.SpecValuation.AddAssertVariable($ID.text, $v.Text); }
	|	^(DEFINITION ID (p=process { processes.Add(Spec.DefinitionDatabase[$p.value.Name].Process); })+)
		{
			BProcess proc = processes.Count == 1 ? processes[0] : new BPELProcessInterleave(processes);
			Spec.DefinitionDatabase.Add($ID.text, new Definition($ID.text, new string[] { }, proc));
		}
	|	^(ASSERT p=process assertion[$p.value])
	;

process returns [DefinitionRef value]
	:	n=(PNAME | ID) { $value = Ref($n); }
	;

assertion[DefinitionRef p]
	:	'deadlockfree' { AddAssertion(new BPELAssertionDeadLock(p)); }
	|	'nonterminating' { AddAssertion(new BPELAssertionDeadLock(p, true)); }
	|	'divergencefree' { AddAssertion(new BPELAssertionDivergence(p)); }
	|	^('|=' LTL) { AddAssertion(new BPELAssertionLTL(p, $LTL.text)); }
	|	^('reaches' ID) { AddAssertion(new BPELAssertionReachability(p, $ID.text)); }
	|	^('refines' q=process) { AddAssertion(new BPELAssertionRefinement(p, $q.value)); }
	|	^('refines<F>' q=process) { AddAssertion(new BPELAssertionRefinementF(p, $q.value)); }
	|	^('with' ID INT) { AddAssertion(new BPELSynthesisResponseTime(p, $ID.text, int.Parse($INT.text))); }
	;

expression returns [Expression value]
	:	^(op=('||' | '&&' | '==' | '!=' | '<' | '<=' | '>' | '>=' | '+' | '-' | '*' | '/' | '%') a=expression b=expression)
		{ $value = new PrimitiveApplication($op.text, $a.value, $b.value); }
	|	^('!' a=expression) { $value = new PrimitiveApplication("!", $a.value); }
	|	^(NEG a=expression) { $value = new PrimitiveApplication("-", $a.value); }
	|	INT { $value = new IntConstant(int.Parse($INT.text)); }
	|	'true' { $value = new BoolConstant(true); }
	|	'false' { $value = new BoolConstant(false); }
	|	ID { $value = ConstantDatabase.ContainsKey($ID.text) ? ConstantDatabase[$ID.text] : new Variable($ID.text); }
	;
