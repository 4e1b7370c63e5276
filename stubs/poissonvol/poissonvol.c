/* Stand-in for poissonvol.dll, the vendor's native solver that TRfemGH's SolverHandle wraps.
 * It solves div(kappa grad u) = 0 with linear tetrahedral finite elements, u = 20 on hot vertices and
 * u = -13.1 on cold ones, by conjugate gradients preconditioned with the diagonal.
 * Its licence call stands in for the vendor's licence server, which always refuses a lease. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>

#define HOT 20.0
#define COLD (-13.1)
#define FREE_EXPIRED 20
#define REFUSAL "The licence server refused a lease for this device: TRfem runs as Free expired."

typedef struct {
    int nverts, ntets;
    int *tets;          /* four vertex indices per tet */
    double *stiffness;  /* the 4x4 element matrix of each tet */
    double *diagonal;   /* the assembled matrix's diagonal */
    double *fixed;      /* the boundary value of each vertex, NAN where it is free */
} solver;

int pv_licence(char *message, int capacity, long long *lease_start, long long *lease_end)
{
    snprintf(message, capacity, "%s", REFUSAL);
    *lease_start = 0;
    *lease_end = 0;
    return FREE_EXPIRED;
}

void pv_free(solver *s)
{
    if (!s)
        return;
    free(s->tets);
    free(s->stiffness);
    free(s->diagonal);
    free(s->fixed);
    free(s);
}

static int out_of_range(const int *indices, int count, int limit)
{
    for (int i = 0; i < count; i++)
        if (indices[i] < 0 || indices[i] >= limit)
            return 1;
    return 0;
}

/* Checks the mesh and builds each tet's element matrix: kappa * |V| * grad(phi_i) . grad(phi_j).
 * status: 0 accepted, else rejected with the reason in message. licence: the code of pv_licence. */
solver *pv_alloc(const double *xyz, int nverts, const int *tets, const int *tetrefs, int ntets,
                 const double *kappa, int nkappa, const int *hots, int nhots, const int *colds, int ncolds,
                 double tolerance, int *status, int *licence, char *message, int capacity)
{
    long long start, end;
    char refusal[256];
    *licence = pv_licence(refusal, sizeof refusal, &start, &end);
    *status = 1;
    if (nverts <= 0 || ntets <= 0) {
        snprintf(message, capacity, "The mesh has no vertices or no tets.");
        return NULL;
    }
    if (out_of_range(tets, 4 * ntets, nverts) || out_of_range(tetrefs, ntets, nkappa)
        || out_of_range(hots, nhots, nverts) || out_of_range(colds, ncolds, nverts)) {
        snprintf(message, capacity, "An index of a tet, a tetref or a boundary vertex is out of range.");
        return NULL;
    }
    solver *s = calloc(1, sizeof *s);
    s->nverts = nverts;
    s->ntets = ntets;
    s->tets = malloc(4 * ntets * sizeof *s->tets);
    s->stiffness = malloc(16 * ntets * sizeof *s->stiffness);
    s->diagonal = calloc(nverts, sizeof *s->diagonal);
    s->fixed = malloc(nverts * sizeof *s->fixed);
    for (int t = 0; t < ntets; t++) {
        const int *v = tets + 4 * t;
        double e[3][3], g[4][3];
        for (int k = 0; k < 3; k++)
            for (int c = 0; c < 3; c++)
                e[k][c] = xyz[3 * v[k + 1] + c] - xyz[3 * v[0] + c];
        /* the gradients of the barycentric coordinates: rows of the inverse of [e0 e1 e2] */
        for (int k = 0; k < 3; k++) {
            const double *a = e[(k + 1) % 3], *b = e[(k + 2) % 3];
            g[k + 1][0] = a[1] * b[2] - a[2] * b[1];
            g[k + 1][1] = a[2] * b[0] - a[0] * b[2];
            g[k + 1][2] = a[0] * b[1] - a[1] * b[0];
        }
        double det = e[0][0] * g[1][0] + e[0][1] * g[1][1] + e[0][2] * g[1][2];
        double volume = fabs(det) / 6;
        if (!(volume > tolerance)) {
            snprintf(message, capacity, "Tet %d (vertices %d, %d, %d, %d) has volume %g, which is not above the tolerance %g.",
                     t, v[0], v[1], v[2], v[3], volume, tolerance);
            pv_free(s);
            return NULL;
        }
        for (int c = 0; c < 3; c++) {
            for (int k = 1; k < 4; k++)
                g[k][c] /= det;
            g[0][c] = -g[1][c] - g[2][c] - g[3][c];
        }
        for (int i = 0; i < 4; i++) {
            s->tets[4 * t + i] = v[i];
            for (int j = 0; j < 4; j++) {
                double kij = kappa[tetrefs[t]] * volume * (g[i][0] * g[j][0] + g[i][1] * g[j][1] + g[i][2] * g[j][2]);
                s->stiffness[16 * t + 4 * i + j] = kij;
                if (i == j)
                    s->diagonal[v[i]] += kij;
            }
        }
    }
    for (int i = 0; i < nverts; i++)
        s->fixed[i] = NAN;
    for (int i = 0; i < nhots; i++)
        s->fixed[hots[i]] = HOT;
    for (int i = 0; i < ncolds; i++)
        s->fixed[colds[i]] = COLD;
    *status = 0;
    snprintf(message, capacity, "Mesh accepted: %d vertices, %d tets, %d hot and %d cold vertices.", nverts, ntets, nhots, ncolds);
    return s;
}

/* y = K x, over all vertices */
static void multiply(const solver *s, const double *x, double *y)
{
    for (int i = 0; i < s->nverts; i++)
        y[i] = 0;
    for (int t = 0; t < s->ntets; t++) {
        const int *v = s->tets + 4 * t;
        const double *k = s->stiffness + 16 * t;
        for (int i = 0; i < 4; i++)
            y[v[i]] += k[4 * i] * x[v[0]] + k[4 * i + 1] * x[v[1]] + k[4 * i + 2] * x[v[2]] + k[4 * i + 3] * x[v[3]];
    }
}

static double dot(const double *a, const double *b, int n)
{
    double sum = 0;
    for (int i = 0; i < n; i++)
        sum += a[i] * b[i];
    return sum;
}

/* Writes u at every vertex; gives the number of iterations, or -1 where they ran out or no mesh was accepted. */
int pv_solve(const solver *s, double *u, char *message, int capacity)
{
    if (!s) {
        snprintf(message, capacity, "No mesh has been accepted.");
        return -1;
    }
    int n = s->nverts, iterations = 0;
    double *r = malloc(n * sizeof *r), *z = malloc(n * sizeof *z), *p = malloc(n * sizeof *p), *q = malloc(n * sizeof *q);
    /* u starts at the boundary values; r = -K u on the free vertices */
    for (int i = 0; i < n; i++)
        u[i] = isnan(s->fixed[i]) ? 0 : s->fixed[i];
    multiply(s, u, r);
    for (int i = 0; i < n; i++)
        r[i] = isnan(s->fixed[i]) ? -r[i] : 0;
    double norm_b = sqrt(dot(r, r, n)), residual = norm_b;
    for (int i = 0; i < n; i++)
        p[i] = z[i] = s->diagonal[i] > 0 ? r[i] / s->diagonal[i] : r[i];
    double rz = dot(r, z, n);
    while (residual > 1e-13 * norm_b && iterations < 10 * n + 100) {
        multiply(s, p, q);
        for (int i = 0; i < n; i++)
            if (!isnan(s->fixed[i]))
                q[i] = 0;
        double alpha = rz / dot(p, q, n);
        for (int i = 0; i < n; i++) {
            u[i] += alpha * p[i];
            r[i] -= alpha * q[i];
            z[i] = s->diagonal[i] > 0 ? r[i] / s->diagonal[i] : r[i];
        }
        double rz_next = dot(r, z, n);
        for (int i = 0; i < n; i++)
            p[i] = z[i] + rz_next / rz * p[i];
        rz = rz_next;
        residual = sqrt(dot(r, r, n));
        iterations++;
    }
    int converged = residual <= 1e-13 * norm_b;
    snprintf(message, capacity, "Conjugate gradients: %d iterations, relative residual %.3g%s", iterations,
             norm_b > 0 ? residual / norm_b : 0.0, converged ? "." : ", not converged.");
    free(r);
    free(z);
    free(p);
    free(q);
    return converged ? iterations : -1;
}
