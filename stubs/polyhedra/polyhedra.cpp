// Stand-in for the native polyhedra library (polyhedra.dll) declared in
// 002_PATBPEL/src/LTS/Polyhedron.cs: a thin wrapper over the Parma Polyhedra Library.
// A handle is an NNC_Polyhedron*; variable i is dimension i, and dimensions are added as
// higher indices are used.
#include <ppl.hh>
#include <gmpxx.h>
#include <algorithm>
#include <cstdlib>
#include <cstring>
#include <string>
#include <vector>

using namespace Parma_Polyhedra_Library;
typedef NNC_Polyhedron P;

namespace {

void Grow(P* p, dimension_type n) {
  if (p->space_dimension() < n) p->add_space_dimensions_and_embed(n - p->space_dimension());
}

void Add(P* p, const Constraint& c) {
  Grow(p, c.space_dimension());
  p->add_constraint(c);
}

Linear_Expression Sum(const int* vars, const int* coefs, int len, int c) {
  Linear_Expression e(c);
  for (int i = 0; i < len; i++) e += coefs[i] * Variable(vars[i]);
  return e;
}

Variables_Set Vars(P* p, const int* vars, int len) {
  Variables_Set s;
  for (int i = 0; i < len; i++) {
    Grow(p, vars[i] + 1);
    s.insert(Variable(vars[i]));
  }
  return s;
}

// Row: [0] the constant, [i+1] the coefficient of v_i; kind: 0 '=', 1 '>=', 2 '>'.
struct Row { std::vector<mpz_class> a; int kind; };

Row ToRow(const Constraint& c, dimension_type n) {
  Row r;
  r.kind = c.is_equality() ? 0 : c.is_strict_inequality() ? 2 : 1;
  r.a.push_back(c.inhomogeneous_term());
  for (dimension_type i = 0; i < n; i++)
    r.a.push_back(i < c.space_dimension() ? mpz_class(c.coefficient(Variable(i))) : mpz_class(0));
  return r;
}

void Normalize(Row& r) {
  mpz_class g = 0;
  for (size_t i = 0; i < r.a.size(); i++) g = gcd(g, r.a[i]);
  if (g > 1) for (size_t i = 0; i < r.a.size(); i++) r.a[i] /= g;
}

std::string Side(const Row& r, int sign) {
  std::string s;
  for (size_t i = 1; i < r.a.size(); i++) {
    if (sgn(r.a[i]) != sign) continue;
    mpz_class k = abs(r.a[i]);
    if (!s.empty()) s += "+";
    if (k != 1) s += k.get_str() + "*";
    s += "v" + std::to_string(i - 1);
  }
  if (sgn(r.a[0]) == sign) s += (s.empty() ? "" : "+") + mpz_class(abs(r.a[0])).get_str();
  return s.empty() ? "0" : s;
}

// The minimized system with equalities in reduced echelon form (the pivot is the highest
// variable) and inequalities reduced by them, so equal polyhedra give equal rows.
std::vector<Row> Canonical(const P* p) {
  dimension_type n = p->space_dimension();
  std::vector<Row> rows;
  const Constraint_System& cs = p->minimized_constraints();
  for (Constraint_System::const_iterator it = cs.begin(); it != cs.end(); ++it) rows.push_back(ToRow(*it, n));
  for (size_t e = 0; e < rows.size(); e++) {
    if (rows[e].kind != 0) continue;
    size_t piv = n;
    while (piv > 0 && rows[e].a[piv] == 0) piv--;
    if (piv == 0) continue;
    if (rows[e].a[piv] < 0) for (size_t i = 0; i <= n; i++) rows[e].a[i] = -rows[e].a[i];
    for (size_t r = 0; r < rows.size(); r++) {
      if (r == e || rows[r].a[piv] == 0) continue;
      mpz_class k = rows[r].a[piv];
      for (size_t i = 0; i <= n; i++) rows[r].a[i] = rows[e].a[piv] * rows[r].a[i] - k * rows[e].a[i];
      Normalize(rows[r]);
    }
  }
  for (size_t r = 0; r < rows.size(); r++) Normalize(rows[r]);
  return rows;
}

std::string Text(const Row& r) {
  if (r.kind == 0) return Side(r, 1) + "=" + Side(r, -1);
  return Side(r, -1) + (r.kind == 1 ? "<=" : "<") + Side(r, 1);
}

}  // namespace

extern "C" {

void SeedRand(int seed) { srand(seed); }
void* TrueConstraint() { return new P(0, UNIVERSE); }
void* FalseConstraint() { return new P(0, EMPTY); }
void Free(void* h) { delete static_cast<P*>(h); }
void* Clone(void* h) { return new P(*static_cast<P*>(h)); }

// The marshaller frees the returned string with free().
char* GetId(void* h) {
  P* p = static_cast<P*>(h);
  std::string s;
  if (p->is_empty()) s = "false";
  else if (p->is_universe()) s = "true";
  else {
    std::vector<std::string> parts;
    std::vector<Row> rows = Canonical(p);
    for (size_t i = 0; i < rows.size(); i++) parts.push_back(Text(rows[i]));
    std::sort(parts.begin(), parts.end());
    for (size_t i = 0; i < parts.size(); i++) s += (i ? "&" : "") + parts[i];
  }
  return strdup(s.c_str());
}

int IsSatisfiable(void* h) { return static_cast<P*>(h)->is_empty() ? 0 : 1; }
int IsTrue(void* h) { return static_cast<P*>(h)->is_universe() ? 1 : 0; }
int IsFalse(void* h) { return static_cast<P*>(h)->is_empty() ? 1 : 0; }

// The highest variable that occurs in the minimized constraints, or -1.
int GetHighestDimension(void* h) {
  int top = -1;
  const Constraint_System& cs = static_cast<P*>(h)->minimized_constraints();
  for (Constraint_System::const_iterator it = cs.begin(); it != cs.end(); ++it)
    for (dimension_type i = 0; i < it->space_dimension(); i++)
      if (it->coefficient(Variable(i)) != 0 && (int)i > top) top = i;
  return top;
}

// Whether the parameter point pi0 (values of v_0..v_len-1) lies outside the projection of h onto
// those variables; if so, neg becomes the negation of one violated constraint (a random one when
// asked), and otherwise stays as it is.
int Incompatible(void* h, int random, const int* pi0, int len, void* neg) {
  P proj(*static_cast<P*>(h));
  Grow(&proj, len);
  Variables_Set rest;
  for (dimension_type i = len; i < proj.space_dimension(); i++) rest.insert(Variable(i));
  proj.unconstrain(rest);
  std::vector<Constraint> violated;
  std::vector<int> signs;
  const Constraint_System& cs = proj.minimized_constraints();
  for (Constraint_System::const_iterator it = cs.begin(); it != cs.end(); ++it) {
    mpz_class v = it->inhomogeneous_term();
    for (dimension_type i = 0; i < it->space_dimension() && (int)i < len; i++) v += it->coefficient(Variable(i)) * pi0[i];
    if (it->is_equality() ? v != 0 : it->is_strict_inequality() ? v <= 0 : v < 0) {
      violated.push_back(*it);
      signs.push_back(sgn(v));
    }
  }
  if (violated.empty()) return 0;
  size_t k = random ? rand() % violated.size() : 0;
  const Constraint& c = violated[k];
  Linear_Expression e(c.inhomogeneous_term());
  for (dimension_type i = 0; i < c.space_dimension(); i++) e += c.coefficient(Variable(i)) * Variable(i);
  P* n = static_cast<P*>(neg);
  *n = P(c.space_dimension(), UNIVERSE);
  if (c.is_equality() && signs[k] > 0) n->add_constraint(e > 0);
  else if (c.is_strict_inequality()) n->add_constraint(e <= 0);
  else n->add_constraint(e < 0);
  return 1;
}

void Add_L_Const(void* h, int v, int c) { Add(static_cast<P*>(h), Variable(v) < c); }
void Add_Leq_Const(void* h, int v, int c) { Add(static_cast<P*>(h), Variable(v) <= c); }
void Add_Eq_Const(void* h, int v, int c) { Add(static_cast<P*>(h), Variable(v) == c); }
void Add_Geq_Const(void* h, int v, int c) { Add(static_cast<P*>(h), Variable(v) >= c); }
void Add_G_Const(void* h, int v, int c) { Add(static_cast<P*>(h), Variable(v) > c); }
void Add_L_Var(void* h, int v1, int v2) { Add(static_cast<P*>(h), Variable(v1) < Variable(v2)); }
void Add_Leq_Var(void* h, int v1, int v2) { Add(static_cast<P*>(h), Variable(v1) <= Variable(v2)); }
void Add_Eq_Var(void* h, int v1, int v2) { Add(static_cast<P*>(h), Variable(v1) == Variable(v2)); }
void Add_Geq_Var(void* h, int v1, int v2) { Add(static_cast<P*>(h), Variable(v1) >= Variable(v2)); }
void Add_G_Var(void* h, int v1, int v2) { Add(static_cast<P*>(h), Variable(v1) > Variable(v2)); }

void Add_inequality_large(void* h, const int* vars, const int* coefs, int len, int c) {
  Add(static_cast<P*>(h), Sum(vars, coefs, len, c) >= 0);
}
void Add_inequality_strict(void* h, const int* vars, const int* coefs, int len, int c) {
  Add(static_cast<P*>(h), Sum(vars, coefs, len, c) > 0);
}
void Add_equality(void* h, const int* vars, const int* coefs, int len, int c) {
  Add(static_cast<P*>(h), Sum(vars, coefs, len, c) == 0);
}

void Intersection(void* h, void* h2) {
  P* p = static_cast<P*>(h);
  P q(*static_cast<P*>(h2));
  Grow(p, q.space_dimension());
  Grow(&q, p->space_dimension());
  p->intersection_assign(q);
}

void Hide(void* h, const int* vars, int len) {
  P* p = static_cast<P*>(h);
  p->unconstrain(Vars(p, vars, len));
}

void TimeElapsing(void* h, const int* vars, int len) {
  P* p = static_cast<P*>(h);
  if (len == 0) return;
  Vars(p, vars, len);
  Linear_Expression d;
  for (int i = 0; i < len; i++) d += Variable(vars[i]);
  Generator_System gs;
  gs.insert(point(0 * Variable(p->space_dimension() - 1)));
  gs.insert(ray(d));
  p->time_elapse_assign(P(gs));
}

// Variable offset+i becomes offset+map[i]; the others keep their index.
void Rename(void* h, int offset, const int* map, int len) {
  P* p = static_cast<P*>(h);
  Grow(p, offset + len);
  Partial_Function f;
  for (dimension_type i = 0; i < p->space_dimension(); i++)
    f.insert(i, (int)i >= offset && (int)i < offset + len ? offset + map[i - offset] : i);
  p->map_space_dimensions(f);
}

}
