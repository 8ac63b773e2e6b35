grammar BPLTree;

options
{
	language=CSharp3;
	output=AST;
	ASTLabelType=CommonTree;
}

tokens
{
	DEFINITION;
	ASSERT;
	LTL;
	NEG;
}

@lexer::namespace { PAT.BPEL }
@parser::namespace { PAT.BPEL }

@lexer::header
{
using PAT.Common.Classes.Ultility;
}

@parser::header
{
using PAT.Common.Classes.Ultility;
}

@lexer::members
{
	public override void ReportError(RecognitionException e)
	{
		throw new ParsingException(GetErrorHeader(e) + " " + GetErrorMessage(e, TokenNames));
	}
}

@parser::members
{
	public Specification Spec;
	public List<string> GlobalVarNames = new List<string>();
	public List<string> GlobalConstNames = new List<string>();
	public List<string> GlobalRecordNames = new List<string>();
	public List<string> ChannelNames = new List<string>();
	public List<string> LTLStatePropertyNames = new List<string>();
	public List<string> DefinitionNames = new List<string>();
	public bool IsParameterized;
	public bool HasArbitraryProcess;

	bool IsConstant(CommonTree e)
	{
		return e.Type == INT || e.Text == "true" || e.Text == "false" || (e.Type == ID && GlobalConstNames.Contains(e.Text));
	}

	public override void ReportError(RecognitionException e)
	{
		throw new ParsingException(GetErrorHeader(e) + " " + GetErrorMessage(e, TokenNames));
	}
}

// The return value makes ANTLR emit the specification_return class that Specification names.
public specification returns [int StatementCount]
	:	(statement { $StatementCount++; })* EOF -> statement*
	;

statement
	:	'#define' ID e=expression ';'
		{ if (IsConstant($e.tree)) GlobalConstNames.Add($ID.text); else LTLStatePropertyNames.Add($ID.text); }
		-> ^('#define' ID expression)
	|	'var' ID '=' v=value ';' { GlobalVarNames.Add($ID.text); } -> ^('var' ID $v)
	|	ID '=' process ('|||' process)* ';' { DefinitionNames.Add($ID.text); } -> ^(DEFINITION ID process+)
	|	'#assert' process assertion ';' -> ^(ASSERT process assertion)
	;

value
	:	INT | '-' INT -> INT["-" + $INT.text] | 'true' | 'false'
	;

process
	:	PNAME | ID
	;

assertion
	:	'deadlockfree'
	|	'nonterminating'
	|	'divergencefree'
	|	'|=' f=ltl -> ^('|=' LTL[$f.text])
	|	'reaches' ID -> ^('reaches' ID)
	|	'refines' process -> ^('refines' process)
	|	'refines<F>' process -> ^('refines<F>' process)
	|	'.' ID 'with' 'responseTime' '<=' INT -> ^('with' ID INT)
	;

ltl	:	ltlOr ('->' ltl)? ;
ltlOr	:	ltlAnd ('||' ltlAnd)* ;
ltlAnd	:	ltlUntil ('&&' ltlUntil)* ;
ltlUntil:	ltlUnary (('U' | 'R') ltlUntil)? ;
ltlUnary
	:	('!' | '[]' | '<>' | 'X') ltlUnary
	|	'(' ltl ')'
	|	'true' | 'false'
	|	ID ('.' ID)*
	;

expression
	:	andExpr ('||'^ andExpr)*
	;

andExpr
	:	eqExpr ('&&'^ eqExpr)*
	;

eqExpr
	:	relExpr (('=='^ | '!='^) relExpr)*
	;

relExpr
	:	addExpr (('<'^ | '<='^ | '>'^ | '>='^) addExpr)*
	;

addExpr
	:	mulExpr (('+'^ | '-'^) mulExpr)*
	;

mulExpr
	:	unaryExpr (('*'^ | '/'^ | '%'^) unaryExpr)*
	;

unaryExpr
	:	'!'^ unaryExpr
	|	('-' INT)=> '-' INT -> INT["-" + $INT.text]
	|	'-' unaryExpr -> ^(NEG unaryExpr)
	|	primary
	;

primary
	:	INT
	|	'true'
	|	'false'
	|	ID
	|	'(' expression ')' -> expression
	;

PNAME	:	'\'' ~('\'' | '\r' | '\n')+ '\'' ;
ID	:	('a'..'z' | 'A'..'Z' | '_') ('a'..'z' | 'A'..'Z' | '0'..'9' | '_')* ;
INT	:	'0'..'9'+ ;
WS	:	(' ' | '\t' | '\r' | '\n')+ { $channel = Hidden; } ;
COMMENT	:	'//' ~('\r' | '\n')* { Skip(); } ;
BLOCK_COMMENT	:	'/*' (options { greedy=false; } : .)* '*/' { Skip(); } ;
