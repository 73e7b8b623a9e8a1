/* Replacement for the maker's native ML library MLModelLibrary.dll, which is not in the source.
 * Written from the calls the managed wrapper makes (001_CytaZoPipeline/src/MLModelDLL.cs) and
 * from how MLModelManager uses the results; it is not the maker's code or algorithm.
 *
 * A model is a list of nodes. Each node holds an input vector (the mean of the samples merged
 * into it), an output vector, its labels and its sample count. Training adds a node per sample
 * until Parameters.MaximumNeurons is reached, then merges (see make_room). A query finds the
 * nearest node under the query mask (squared Euclidean distance over the masked input dims).
 * Model files are plain text (see saveModels). Built by MLModelLibrary.targets with gcc into a
 * shared library named MLModelLibrary.dll, the name the wrapper's DllImport gives. */
#define _POSIX_C_SOURCE 200809L
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* MLModelDLL.ReturnCode */
enum {
    NotImplementedError = -1, Failure = 0, Success = 1, UnknownError = 2, IoError = 3,
    ModelNotInitialisedError = 4, InvalidInputError = 5, InvalidMetadataError = 6,
    EncryptionError = 7, DecryptionError = 8, FileCorruptionError = 9,
    FeatureSelectionLabelError = 10, LabelNotFoundError = 11, ModelNotTrainedError = 12,
    NoModelOutputError = 13
};

enum { TYPE_GESTURE = 0, TYPE_JOYSTICK = 1, TYPE_ARTICULATION_BENDS = 2 }; /* ModelId.Type */

/* The structs mirror the C# declarations field by field (sequential layout). */
typedef struct {
    int32_t MaximumNeurons, InsertNeuronThreshold, EpochSize, EdgeMaxAge;
    float WinnerAdjustment, NeighbourAdjustment, WinnerErrorDecrease, NeighbourErrorDecrease,
        ErrorDecrease;
    int32_t KNearestPercentage, KNearestOverrideN;
    float ActivationThreshold;
    int32_t InputCacheFreq, InputCacheSize;
    float LogRegC;
    uint8_t UseMultiButton; /* [MarshalAs(UnmanagedType.U1)] bool */
    float ScalarActivationThreshold;
} Parameters;
typedef char parameters_is_68_bytes[sizeof(Parameters) == 68 ? 1 : -1];

typedef struct { int32_t Code; Parameters Parameters; } ParameterResult;
typedef struct { char **Ids; int32_t IdsLength; } ModelList;
typedef struct { char **BindingIds; int32_t IdsLength; } BindingList;
typedef struct {
    int32_t ReturnCode;
    float *OutputValues; int32_t OutputValuesLength;
    char **Labels; int32_t LabelsLength;
} ModelOutput;
typedef struct {
    int32_t Code, LabelsLength, InputDim;
    char **Labels; int32_t *FeaturesLength; int32_t **Features; float **FeatureMeans;
} SelectFeaturesResult;

typedef struct {
    float *in, *out;
    char **labels; int nlabels;
    int count; /* samples merged into this node */
} Node;

typedef struct {
    char *id;
    int type, inDim, outDim, gloveSize;
    Parameters params;
    int *mask; int maskLen;       /* input dims a query compares; none set = all dims */
    char **scalars; int nscalars; /* labels that need ScalarActivationThreshold */
    Node *nodes; int nnodes, cap;
} Model;

static Model **models;
static int nmodels;
/* getBindingList and debugNodes are called by the wrapper without its lock, so every export
 * takes this one. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static const char *IDLE_LABEL = "IDLE"; /* ControllerButton.IDLE, the baseline of selectFeatures */

/* ---- helpers ---- */

static char *dupstr(const char *s)
{
    size_t n = strlen(s) + 1;
    char *d = malloc(n);
    memcpy(d, s, n);
    return d;
}

static Parameters default_params(void)
{
    Parameters p = {1350, 10, 1000, 15133, 0.5f, 0.04f, 0.8f, 0.6f, 0.1f, 5, 50, 20.0f, 10, 1000,
                    100.0f, 0, 50.0f};
    return p;
}

static void free_strings(char **s, int n)
{
    if (!s) return;
    for (int i = 0; i < n; i++) free(s[i]);
    free(s);
}

static char **copy_strings(char **s, int n)
{
    char **d = malloc(sizeof(char *) * (n > 0 ? n : 1));
    for (int i = 0; i < n; i++) d[i] = dupstr(s[i]);
    return d;
}

static void free_node(Node *n)
{
    free(n->in);
    free(n->out);
    free_strings(n->labels, n->nlabels);
}

static void free_model(Model *m)
{
    if (!m) return;
    for (int i = 0; i < m->nnodes; i++) free_node(&m->nodes[i]);
    free(m->nodes);
    free(m->mask);
    free_strings(m->scalars, m->nscalars);
    free(m->id);
    free(m);
}

static int find_index(const char *id)
{
    if (!id) return -1;
    for (int i = 0; i < nmodels; i++)
        if (strcmp(models[i]->id, id) == 0) return i;
    return -1;
}

static Model *find_model(const char *id)
{
    int i = find_index(id);
    return i < 0 ? NULL : models[i];
}

static Model *new_model(const char *id, int type, int inDim, int outDim, int gloveSize)
{
    Model *m = calloc(1, sizeof(Model));
    m->id = dupstr(id);
    m->type = type;
    m->inDim = inDim;
    m->outDim = outDim;
    m->gloveSize = gloveSize;
    m->params = default_params();
    return m;
}

static void add_model(Model *m)
{
    models = realloc(models, sizeof(Model *) * (nmodels + 1));
    models[nmodels++] = m;
}

static int node_has_label(const Node *n, const char *label)
{
    for (int i = 0; i < n->nlabels; i++)
        if (strcmp(n->labels[i], label) == 0) return 1;
    return 0;
}

/* Same labels, in any order. */
static int same_labels(const Node *n, char **labels, int nlabels)
{
    if (n->nlabels != nlabels) return 0;
    for (int i = 0; i < nlabels; i++)
        if (!node_has_label(n, labels[i])) return 0;
    return 1;
}

static int is_scalar(const Model *m, const char *label)
{
    for (int i = 0; i < m->nscalars; i++)
        if (strcmp(m->scalars[i], label) == 0) return 1;
    return 0;
}

/* Squared distance; over the query mask when use_mask is set and a mask exists. */
static float distance(const Model *m, const float *a, const float *b, int use_mask)
{
    float d = 0;
    if (use_mask && m->maskLen > 0) {
        for (int i = 0; i < m->maskLen; i++) {
            float t = a[m->mask[i]] - b[m->mask[i]];
            d += t * t;
        }
    } else {
        for (int i = 0; i < m->inDim; i++) {
            float t = a[i] - b[i];
            d += t * t;
        }
    }
    return d;
}

static void push_node(Model *m, const float *in, const float *out, char **labels, int nlabels,
                      int count)
{
    if (m->nnodes == m->cap) {
        m->cap = m->cap ? m->cap * 2 : 64;
        m->nodes = realloc(m->nodes, sizeof(Node) * m->cap);
    }
    Node *n = &m->nodes[m->nnodes++];
    n->in = malloc(sizeof(float) * m->inDim);
    n->out = malloc(sizeof(float) * (m->outDim > 0 ? m->outDim : 1));
    memcpy(n->in, in, sizeof(float) * m->inDim);
    memcpy(n->out, out, sizeof(float) * m->outDim);
    n->labels = copy_strings(labels, nlabels);
    n->nlabels = nlabels;
    n->count = count;
}

static void remove_node(Model *m, int i)
{
    free_node(&m->nodes[i]);
    memmove(&m->nodes[i], &m->nodes[i + 1], sizeof(Node) * (m->nnodes - i - 1));
    m->nnodes--;
}

/* Folds count samples with means in/out into node n: the count-weighted mean. */
static void merge_into(const Model *m, Node *n, const float *in, const float *out, int count)
{
    float w = (float)count / (float)(n->count + count);
    for (int i = 0; i < m->inDim; i++) n->in[i] += (in[i] - n->in[i]) * w;
    for (int i = 0; i < m->outDim; i++) n->out[i] += (out[i] - n->out[i]) * w;
    n->count += count;
}

/* Nearest node (full input, no mask) with exactly these labels, skipping node skip; -1 if none. */
static int nearest_same_labels(const Model *m, const float *in, char **labels, int nlabels,
                               int skip)
{
    int best = -1;
    float bestd = 0;
    for (int i = 0; i < m->nnodes; i++) {
        if (i == skip || !same_labels(&m->nodes[i], labels, nlabels)) continue;
        float d = distance(m, in, m->nodes[i].in, 0);
        if (best < 0 || d < bestd) { best = i; bestd = d; }
    }
    return best;
}

/* Groups the nodes by label set: rep[g] is the first node of group g, size[g] its node count.
 * Returns the number of groups and, in *largest, the group with the most nodes. */
static int label_groups(const Model *m, int *rep, int *size, int *largest)
{
    int ng = 0;
    *largest = -1;
    for (int i = 0; i < m->nnodes; i++) {
        int g = 0;
        while (g < ng && !same_labels(&m->nodes[rep[g]], m->nodes[i].labels, m->nodes[i].nlabels))
            g++;
        if (g == ng) { rep[ng] = i; size[ng++] = 0; }
        size[g]++;
        if (*largest < 0 || size[g] > size[*largest]) *largest = g;
    }
    return ng;
}

/* Frees one node slot: the label set holding the most nodes gives up its node with the fewest
 * samples, merged into that node's nearest node of the same set. Returns 0 when every label set
 * has a single node, so nothing can be merged. */
static int make_room(Model *m)
{
    int *rep = malloc(sizeof(int) * (m->nnodes + 1)), *size = malloc(sizeof(int) * (m->nnodes + 1));
    int largest, victim = -1;
    label_groups(m, rep, size, &largest);
    if (largest >= 0 && size[largest] >= 2) {
        const Node *g = &m->nodes[rep[largest]];
        for (int i = 0; i < m->nnodes; i++)
            if (same_labels(&m->nodes[i], g->labels, g->nlabels) &&
                (victim < 0 || m->nodes[i].count <= m->nodes[victim].count))
                victim = i;
    }
    free(rep);
    free(size);
    if (victim < 0) return 0;
    Node *v = &m->nodes[victim];
    int target = nearest_same_labels(m, v->in, v->labels, v->nlabels, victim);
    merge_into(m, &m->nodes[target], v->in, v->out, v->count);
    remove_node(m, victim);
    return 1;
}

/* Node counts of the sample's label set (*own) and of the largest label set. */
static void group_sizes(const Model *m, char **labels, int nlabels, int *own, int *largestSize)
{
    int *rep = malloc(sizeof(int) * (m->nnodes + 1)), *size = malloc(sizeof(int) * (m->nnodes + 1));
    int largest, ng = label_groups(m, rep, size, &largest);
    *own = 0;
    *largestSize = largest >= 0 ? size[largest] : 0;
    for (int g = 0; g < ng; g++)
        if (same_labels(&m->nodes[rep[g]], labels, nlabels)) *own = size[g];
    free(rep);
    free(size);
}

/* ---- model list ---- */

EXPORT int32_t createModel(const char *id, int32_t inputDimension, int32_t outputDimension,
                           int32_t gloveSize, int32_t modelType)
{
    if (!id || !*id || strchr(id, '\n') || inputDimension <= 0 || outputDimension <= 0) return InvalidInputError;
    pthread_mutex_lock(&lock);
    int ret = Failure; /* an id that already exists */
    if (find_index(id) < 0) {
        add_model(new_model(id, modelType, inputDimension, outputDimension, gloveSize));
        ret = Success;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

EXPORT int32_t removeModel(const char *id)
{
    pthread_mutex_lock(&lock);
    int i = find_index(id), ret = ModelNotInitialisedError;
    if (i >= 0) {
        free_model(models[i]);
        memmove(&models[i], &models[i + 1], sizeof(Model *) * (nmodels - i - 1));
        nmodels--;
        ret = Success;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Ids in creation (or file) order; with no model, the single entry "ERROR_NO_MODELS". */
EXPORT ModelList getModelIDs(void)
{
    ModelList l;
    pthread_mutex_lock(&lock);
    if (nmodels == 0) {
        l.Ids = malloc(sizeof(char *));
        l.Ids[0] = dupstr("ERROR_NO_MODELS");
        l.IdsLength = 1;
    } else {
        l.Ids = malloc(sizeof(char *) * nmodels);
        for (int i = 0; i < nmodels; i++) l.Ids[i] = dupstr(models[i]->id);
        l.IdsLength = nmodels;
    }
    pthread_mutex_unlock(&lock);
    return l;
}

EXPORT int32_t freeModelList(ModelList list)
{
    free_strings(list.Ids, list.IdsLength);
    return Success;
}

/* ---- training and bindings ---- */

EXPORT int32_t trainModel(const char *id, const float *inputValues, int32_t inputLength,
                          const float *outputValues, int32_t outputLength, char **labels,
                          int32_t labelsLength)
{
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    int ret = Success;
    if (!m) { ret = ModelNotInitialisedError; goto out; }
    if (!inputValues || inputLength != m->inDim || !outputValues || outputLength != m->outDim ||
        !labels || labelsLength < 1) {
        ret = InvalidInputError;
        goto out;
    }
    for (int i = 0; i < labelsLength; i++)
        if (!labels[i] || !*labels[i] || strchr(labels[i], '\n')) { ret = InvalidInputError; goto out; }

    if (m->nnodes >= m->params.MaximumNeurons) {
        int own, largest;
        group_sizes(m, labels, labelsLength, &own, &largest);
        /* The sample joins its nearest node when its own label set is the largest (or nothing
         * else can give up a node); otherwise the largest set gives up a node for it. */
        if (own > 0 && (own >= largest || !make_room(m))) {
            int t = nearest_same_labels(m, inputValues, labels, labelsLength, -1);
            merge_into(m, &m->nodes[t], inputValues, outputValues, 1);
            goto out;
        }
        if (own == 0 && !make_room(m)) { ret = Failure; goto out; }
    }
    push_node(m, inputValues, outputValues, labels, labelsLength, 1);
out:
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Drops the labels from every node; a node left without labels is removed. */
EXPORT int32_t deleteBinding(const char *id, char **labels, int32_t labelsLength)
{
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    int ret = LabelNotFoundError;
    if (!m) { ret = ModelNotInitialisedError; goto out; }
    if (!labels || labelsLength < 1) { ret = InvalidInputError; goto out; }
    for (int i = m->nnodes - 1; i >= 0; i--) {
        Node *n = &m->nodes[i];
        for (int j = n->nlabels - 1; j >= 0; j--) {
            int hit = 0;
            for (int k = 0; k < labelsLength && !hit; k++)
                hit = labels[k] && strcmp(n->labels[j], labels[k]) == 0;
            if (!hit) continue;
            free(n->labels[j]);
            memmove(&n->labels[j], &n->labels[j + 1], sizeof(char *) * (n->nlabels - j - 1));
            n->nlabels--;
            ret = Success;
        }
        if (n->nlabels == 0) remove_node(m, i);
    }
out:
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Distinct labels held, in the order their first node was trained; unknown id gives none. */
static int collect_labels(const Model *m, char ***out)
{
    int n = 0, cap = 8;
    char **l = malloc(sizeof(char *) * cap);
    for (int i = 0; m && i < m->nnodes; i++)
        for (int j = 0; j < m->nodes[i].nlabels; j++) {
            const char *s = m->nodes[i].labels[j];
            int seen = 0;
            for (int k = 0; k < n && !seen; k++) seen = strcmp(l[k], s) == 0;
            if (seen) continue;
            if (n == cap) l = realloc(l, sizeof(char *) * (cap *= 2));
            l[n++] = dupstr(s);
        }
    *out = l;
    return n;
}

EXPORT BindingList getBindingList(const char *id)
{
    BindingList b = {NULL, 0};
    pthread_mutex_lock(&lock);
    b.IdsLength = collect_labels(find_model(id), &b.BindingIds);
    pthread_mutex_unlock(&lock);
    return b;
}

EXPORT int32_t freeBindingList(BindingList list)
{
    free_strings(list.BindingIds, list.IdsLength);
    return Success;
}

/* ---- query ---- */

/* OutputValues: the output vector of the nearest node (outDim floats). Labels: that node's labels
 * first, in best-match order. For GESTURE models the labels are voted on by the k nearest nodes
 * (k = KNearestPercentage % of the nodes, at most KNearestOverrideN, at least 1): a label is kept
 * when the share of those k nodes carrying it, in percent, reaches ActivationThreshold
 * (ScalarActivationThreshold for the scalar labels). Without UseMultiButton only the nearest
 * node's labels are candidates; with it, labels of the other k nodes follow in the order of their
 * nearest node. No label kept gives NoModelOutputError. JOYSTICK and ARTICULATION_BENDS models
 * return the nearest node's labels without a vote. */
EXPORT ModelOutput queryModel(const char *id, const float *inputValues, int32_t length)
{
    ModelOutput o = {Success, NULL, 0, NULL, 0};
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    if (!m) { o.ReturnCode = ModelNotInitialisedError; goto out; }
    if (!inputValues || length != m->inDim) { o.ReturnCode = InvalidInputError; goto out; }
    if (m->nnodes == 0) { o.ReturnCode = ModelNotTrainedError; goto out; }

    int n = m->nnodes, k = 1;
    if (m->type == TYPE_GESTURE) {
        k = (int)ceil(n * (double)m->params.KNearestPercentage / 100.0);
        if (m->params.KNearestOverrideN > 0 && k > m->params.KNearestOverrideN)
            k = m->params.KNearestOverrideN;
        if (k < 1) k = 1;
        if (k > n) k = n;
    }
    /* k nearest, sorted by distance (insertion into a short sorted list) */
    int *near = malloc(sizeof(int) * k);
    float *neard = malloc(sizeof(float) * k);
    int found = 0;
    for (int i = 0; i < n; i++) {
        float d = distance(m, inputValues, m->nodes[i].in, 1);
        if (found == k && d >= neard[k - 1]) continue;
        int j = found < k ? found++ : k - 1;
        while (j > 0 && neard[j - 1] > d) { near[j] = near[j - 1]; neard[j] = neard[j - 1]; j--; }
        near[j] = i;
        neard[j] = d;
    }

    int cand = m->type == TYPE_GESTURE && m->params.UseMultiButton ? k : 1;
    int cap = 0;
    for (int r = 0; r < cand; r++) cap += m->nodes[near[r]].nlabels;
    o.Labels = malloc(sizeof(char *) * (cap > 0 ? cap : 1));
    for (int r = 0; r < cand; r++) {
        const Node *nd = &m->nodes[near[r]];
        for (int j = 0; j < nd->nlabels; j++) {
            const char *s = nd->labels[j];
            int dup = 0;
            for (int q = 0; q < o.LabelsLength && !dup; q++) dup = strcmp(o.Labels[q], s) == 0;
            if (dup) continue;
            if (m->type == TYPE_GESTURE) {
                int votes = 0;
                for (int q = 0; q < k; q++) votes += node_has_label(&m->nodes[near[q]], s);
                float share = 100.0f * votes / k;
                float need = is_scalar(m, s) ? m->params.ScalarActivationThreshold
                                             : m->params.ActivationThreshold;
                if (share < need) continue;
            }
            o.Labels[o.LabelsLength++] = dupstr(s);
        }
    }
    if (o.LabelsLength == 0) {
        free(o.Labels);
        o.Labels = NULL;
        o.ReturnCode = NoModelOutputError;
    } else {
        o.OutputValuesLength = m->outDim;
        o.OutputValues = malloc(sizeof(float) * m->outDim);
        memcpy(o.OutputValues, m->nodes[near[0]].out, sizeof(float) * m->outDim);
    }
    free(near);
    free(neard);
out:
    pthread_mutex_unlock(&lock);
    return o;
}

EXPORT int32_t freeModelOutput(ModelOutput output)
{
    free(output.OutputValues);
    free_strings(output.Labels, output.LabelsLength);
    return Success;
}

/* ---- parameters, mask, scalar labels ---- */

EXPORT int32_t setModelParams(const char *id, Parameters parameters)
{
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    int ret = Success;
    if (!m) ret = ModelNotInitialisedError;
    else if (parameters.MaximumNeurons < 1) ret = InvalidInputError;
    else {
        m->params = parameters;
        m->params.UseMultiButton = parameters.UseMultiButton ? 1 : 0;
        while (m->nnodes > m->params.MaximumNeurons && make_room(m)) {}
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

EXPORT ParameterResult getModelParams(const char *id)
{
    ParameterResult r;
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    r.Code = m ? Success : ModelNotInitialisedError;
    r.Parameters = m ? m->params : default_params();
    pthread_mutex_unlock(&lock);
    return r;
}

/* mask: the input indices a query compares (MLModelManager passes a digit's sensor indices);
 * an empty mask compares every input. An untrained model takes no mask. */
EXPORT int32_t setQueryMask(const char *id, const int32_t *mask, int32_t length)
{
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    int ret = Success;
    if (!m) { ret = ModelNotInitialisedError; goto out; }
    if (m->nnodes == 0) { ret = ModelNotTrainedError; goto out; }
    if (length < 0 || (length > 0 && !mask)) { ret = InvalidInputError; goto out; }
    for (int i = 0; i < length; i++)
        if (mask[i] < 0 || mask[i] >= m->inDim) { ret = InvalidInputError; goto out; }
    free(m->mask);
    m->mask = NULL;
    m->maskLen = length;
    if (length > 0) {
        m->mask = malloc(sizeof(int) * length);
        memcpy(m->mask, mask, sizeof(int) * length);
    }
out:
    pthread_mutex_unlock(&lock);
    return ret;
}

EXPORT int32_t setScalarThresholdLabels(const char *id, char **labels, int32_t length)
{
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    int ret = Success;
    if (!m) ret = ModelNotInitialisedError;
    else if (length < 0 || (length > 0 && !labels)) ret = InvalidInputError;
    else {
        for (int i = 0; i < length; i++)
            if (!labels[i] || strchr(labels[i], '\n')) { ret = InvalidInputError; goto out; }
        free_strings(m->scalars, m->nscalars);
        m->scalars = copy_strings(labels, length);
        m->nscalars = length;
    }
out:
    pthread_mutex_unlock(&lock);
    return ret;
}

/* ---- feature selection ---- */

/* Per label held: the mean input of its nodes (weighted by samples) and the inputs whose mean
 * differs most from the IDLE mean: those at least half the largest difference, largest first.
 * IDLE itself gets no features. No IDLE label gives FeatureSelectionLabelError. */
EXPORT SelectFeaturesResult selectFeatures(const char *id)
{
    SelectFeaturesResult r;
    memset(&r, 0, sizeof r);
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    if (!m) { r.Code = ModelNotInitialisedError; goto out; }
    if (m->nnodes == 0) { r.Code = ModelNotTrainedError; goto out; }
    char **labels;
    int nl = collect_labels(m, &labels), idle = -1;
    for (int i = 0; i < nl; i++)
        if (strcmp(labels[i], IDLE_LABEL) == 0) idle = i;
    if (idle < 0) { free_strings(labels, nl); r.Code = FeatureSelectionLabelError; goto out; }

    int d = m->inDim;
    r.Code = Success;
    r.LabelsLength = nl;
    r.InputDim = d;
    r.Labels = labels;
    r.FeaturesLength = calloc(nl, sizeof(int32_t));
    r.Features = calloc(nl, sizeof(int32_t *));
    r.FeatureMeans = calloc(nl, sizeof(float *));
    for (int l = 0; l < nl; l++) {
        double *sum = calloc(d, sizeof(double));
        double count = 0;
        for (int i = 0; i < m->nnodes; i++) {
            if (!node_has_label(&m->nodes[i], labels[l])) continue;
            for (int j = 0; j < d; j++) sum[j] += (double)m->nodes[i].in[j] * m->nodes[i].count;
            count += m->nodes[i].count;
        }
        r.FeatureMeans[l] = malloc(sizeof(float) * d);
        for (int j = 0; j < d; j++) r.FeatureMeans[l][j] = (float)(sum[j] / count);
        free(sum);
    }
    for (int l = 0; l < nl; l++) {
        float *diff = malloc(sizeof(float) * d), top = 0;
        int *f = malloc(sizeof(int32_t) * d), nf = 0; /* never NULL: the wrapper copies from it */
        for (int j = 0; j < d; j++) {
            diff[j] = fabsf(r.FeatureMeans[l][j] - r.FeatureMeans[idle][j]);
            if (diff[j] > top) top = diff[j];
        }
        for (int j = 0; j < d && top > 0; j++) {
            if (diff[j] < top * 0.5f) continue;
            int p = nf++;
            while (p > 0 && diff[f[p - 1]] < diff[j]) { f[p] = f[p - 1]; p--; }
            f[p] = j;
        }
        r.Features[l] = f;
        r.FeaturesLength[l] = nf;
        free(diff);
    }
out:
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int32_t freeSelectFeaturesResult(SelectFeaturesResult result)
{
    for (int l = 0; l < result.LabelsLength; l++) {
        if (result.Features) free(result.Features[l]);
        if (result.FeatureMeans) free(result.FeatureMeans[l]);
    }
    free(result.Features);
    free(result.FeatureMeans);
    free(result.FeaturesLength);
    free_strings(result.Labels, result.LabelsLength);
    return Success;
}

/* ---- debug ---- */

static void print_floats(FILE *f, const float *v, int n)
{
    for (int i = 0; i < n; i++) fprintf(f, " %.9g", v[i]);
}

EXPORT int32_t debugNodes(const char *id)
{
    pthread_mutex_lock(&lock);
    Model *m = find_model(id);
    int ret = m ? Success : ModelNotInitialisedError;
    if (m) {
        printf("model %s type %d input %d output %d nodes %d/%d\n", m->id, m->type, m->inDim,
               m->outDim, m->nnodes, m->params.MaximumNeurons);
        for (int i = 0; i < m->nnodes; i++) {
            const Node *n = &m->nodes[i];
            printf("node %d samples %d labels", i, n->count);
            for (int j = 0; j < n->nlabels; j++) printf(" %s", n->labels[j]);
            printf("\n  in ");
            print_floats(stdout, n->in, m->inDim);
            printf("\n  out");
            print_floats(stdout, n->out, m->outDim);
            printf("\n");
        }
        fflush(stdout);
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* ---- save and load ---- */

/* The wrapper passes the path as UTF-16 (CharSet.Unicode); the file system wants UTF-8. */
static char *utf16_to_utf8(const uint16_t *w)
{
    size_t n = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1), *p = s;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) {
            *p++ = (char)(0xE0 | c >> 12);
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | c >> 18);
            *p++ = (char)(0x80 | (c >> 12 & 0x3F));
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return s;
}

static const char *MAGIC = "MLModelLibrary models 1";

/* File format, one item a line; strings take the rest of their line:
 *   MLModelLibrary models 1
 *   models <count>
 *   then per model:
 *   model <id>
 *   dims <type> <inputDim> <outputDim> <gloveSize>
 *   params <the 17 Parameters fields in declaration order, UseMultiButton as 0 or 1>
 *   mask <count> <index>...
 *   scalars <count>, then <count> lines: label <text>
 *   nodes <count>, then per node:
 *     node <samples> <labelCount>, then <labelCount> lines: label <text>
 *     in <inputDim floats>
 *     out <outputDim floats>
 *   end */
EXPORT int32_t saveModels(const uint16_t *filePath)
{
    if (!filePath) return InvalidInputError;
    char *path = utf16_to_utf8(filePath);
    pthread_mutex_lock(&lock);
    FILE *f = fopen(path, "w");
    int ret = Success;
    if (!f) { ret = IoError; goto out; }
    fprintf(f, "%s\nmodels %d\n", MAGIC, nmodels);
    for (int i = 0; i < nmodels; i++) {
        const Model *m = models[i];
        const Parameters *p = &m->params;
        fprintf(f, "model %s\ndims %d %d %d %d\n", m->id, m->type, m->inDim, m->outDim,
                m->gloveSize);
        fprintf(f, "params %d %d %d %d %.9g %.9g %.9g %.9g %.9g %d %d %.9g %d %d %.9g %d %.9g\n",
                p->MaximumNeurons, p->InsertNeuronThreshold, p->EpochSize, p->EdgeMaxAge,
                p->WinnerAdjustment, p->NeighbourAdjustment, p->WinnerErrorDecrease,
                p->NeighbourErrorDecrease, p->ErrorDecrease, p->KNearestPercentage,
                p->KNearestOverrideN, p->ActivationThreshold, p->InputCacheFreq,
                p->InputCacheSize, p->LogRegC, p->UseMultiButton ? 1 : 0,
                p->ScalarActivationThreshold);
        fprintf(f, "mask %d", m->maskLen);
        for (int j = 0; j < m->maskLen; j++) fprintf(f, " %d", m->mask[j]);
        fprintf(f, "\nscalars %d\n", m->nscalars);
        for (int j = 0; j < m->nscalars; j++) fprintf(f, "label %s\n", m->scalars[j]);
        fprintf(f, "nodes %d\n", m->nnodes);
        for (int j = 0; j < m->nnodes; j++) {
            const Node *n = &m->nodes[j];
            fprintf(f, "node %d %d\n", n->count, n->nlabels);
            for (int k = 0; k < n->nlabels; k++) fprintf(f, "label %s\n", n->labels[k]);
            fprintf(f, "in");
            print_floats(f, n->in, m->inDim);
            fprintf(f, "\nout");
            print_floats(f, n->out, m->outDim);
            fprintf(f, "\n");
        }
        fprintf(f, "end\n");
    }
    if (ferror(f)) ret = IoError;
    if (fclose(f) != 0) ret = IoError;
out:
    pthread_mutex_unlock(&lock);
    free(path);
    return ret;
}

typedef struct { FILE *f; char *line; size_t cap; char *rest; } Reader;

/* Reads the next line and checks it starts with key (followed by a space or the end); rest then
 * points after "key ". */
static int expect(Reader *r, const char *key)
{
    ssize_t n = getline(&r->line, &r->cap, r->f);
    if (n < 0) return 0;
    while (n > 0 && (r->line[n - 1] == '\n' || r->line[n - 1] == '\r')) r->line[--n] = 0;
    size_t k = strlen(key);
    if (strncmp(r->line, key, k) != 0 || (r->line[k] != 0 && r->line[k] != ' ')) return 0;
    r->rest = r->line[k] ? r->line + k + 1 : r->line + k;
    return 1;
}

static int read_int(char **s, int *v)
{
    char *e;
    long x = strtol(*s, &e, 10);
    if (e == *s) return 0;
    *v = (int)x;
    *s = e;
    return 1;
}

static int read_float(char **s, float *v)
{
    char *e;
    *v = strtof(*s, &e);
    if (e == *s) return 0;
    *s = e;
    return 1;
}

static int read_floats(Reader *r, const char *key, float *v, int n)
{
    if (!expect(r, key)) return 0;
    char *s = r->rest;
    for (int i = 0; i < n; i++)
        if (!read_float(&s, &v[i])) return 0;
    return 1;
}

static char **read_labels(Reader *r, int n)
{
    char **l = calloc(n > 0 ? n : 1, sizeof(char *));
    if (!l) return NULL;
    for (int i = 0; i < n; i++) {
        if (!expect(r, "label") || !*r->rest) { free_strings(l, n); return NULL; }
        l[i] = dupstr(r->rest);
    }
    return l;
}

static Model *read_model(Reader *r)
{
    int type, in, out, glove, n, b;
    Parameters p;
    if (!expect(r, "model") || !*r->rest) return NULL;
    char *id = dupstr(r->rest), *s;
    Model *m = NULL;
    if (!expect(r, "dims")) goto bad;
    s = r->rest;
    if (!read_int(&s, &type) || !read_int(&s, &in) || !read_int(&s, &out) ||
        !read_int(&s, &glove) || in <= 0 || out <= 0)
        goto bad;
    m = new_model(id, type, in, out, glove);
    if (!expect(r, "params")) goto bad;
    s = r->rest;
    if (!read_int(&s, &p.MaximumNeurons) || !read_int(&s, &p.InsertNeuronThreshold) ||
        !read_int(&s, &p.EpochSize) || !read_int(&s, &p.EdgeMaxAge) ||
        !read_float(&s, &p.WinnerAdjustment) || !read_float(&s, &p.NeighbourAdjustment) ||
        !read_float(&s, &p.WinnerErrorDecrease) || !read_float(&s, &p.NeighbourErrorDecrease) ||
        !read_float(&s, &p.ErrorDecrease) || !read_int(&s, &p.KNearestPercentage) ||
        !read_int(&s, &p.KNearestOverrideN) || !read_float(&s, &p.ActivationThreshold) ||
        !read_int(&s, &p.InputCacheFreq) || !read_int(&s, &p.InputCacheSize) ||
        !read_float(&s, &p.LogRegC) || !read_int(&s, &b) ||
        !read_float(&s, &p.ScalarActivationThreshold) || p.MaximumNeurons < 1)
        goto bad;
    p.UseMultiButton = b ? 1 : 0;
    m->params = p;
    if (!expect(r, "mask")) goto bad;
    s = r->rest;
    if (!read_int(&s, &n) || n < 0 || n > in) goto bad;
    m->mask = malloc(sizeof(int) * (n > 0 ? n : 1));
    m->maskLen = n;
    for (int i = 0; i < n; i++)
        if (!read_int(&s, &m->mask[i]) || m->mask[i] < 0 || m->mask[i] >= in) goto bad;
    if (!expect(r, "scalars") || (s = r->rest, !read_int(&s, &n)) || n < 0) goto bad;
    if (!(m->scalars = read_labels(r, n))) goto bad;
    m->nscalars = n;
    if (!expect(r, "nodes") || (s = r->rest, !read_int(&s, &n)) || n < 0) goto bad;
    float *vin = malloc(sizeof(float) * in), *vout = malloc(sizeof(float) * out);
    for (int i = 0; i < n; i++) {
        int count, nl;
        char **labels = NULL;
        if (!expect(r, "node") || (s = r->rest, !read_int(&s, &count) || !read_int(&s, &nl)) ||
            count < 1 || nl < 1 || !(labels = read_labels(r, nl)) ||
            !read_floats(r, "in", vin, in) || !read_floats(r, "out", vout, out)) {
            if (labels) free_strings(labels, nl);
            free(vin);
            free(vout);
            goto bad;
        }
        push_node(m, vin, vout, labels, nl, count);
        free_strings(labels, nl);
    }
    free(vin);
    free(vout);
    if (!expect(r, "end")) goto bad;
    free(id);
    return m;
bad:
    free(id);
    free_model(m);
    return NULL;
}

/* Replaces every model with the file's, only when the whole file reads back. */
EXPORT int32_t loadModels(const uint16_t *filePath)
{
    if (!filePath) return InvalidInputError;
    char *path = utf16_to_utf8(filePath);
    Reader r = {fopen(path, "r"), NULL, 0, NULL};
    free(path);
    if (!r.f) return IoError;
    int ret = FileCorruptionError, n = 0, got = 0;
    Model **loaded = NULL;
    char *s;
    if (!expect(&r, MAGIC) || *r.rest || !expect(&r, "models") || (s = r.rest, !read_int(&s, &n)) ||
        n < 0)
        goto out;
    if (!(loaded = calloc(n > 0 ? n : 1, sizeof(Model *)))) goto out;
    for (got = 0; got < n; got++) {
        if (!(loaded[got] = read_model(&r))) goto out;
        for (int j = 0; j < got; j++)
            if (strcmp(loaded[j]->id, loaded[got]->id) == 0) { got++; goto out; }
    }
    if (ferror(r.f)) { ret = IoError; goto out; }
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nmodels; i++) free_model(models[i]);
    free(models);
    models = loaded;
    nmodels = n;
    loaded = NULL;
    pthread_mutex_unlock(&lock);
    ret = Success;
out:
    if (loaded) {
        for (int i = 0; i < got; i++) free_model(loaded[i]);
        free(loaded);
    }
    free(r.line);
    fclose(r.f);
    return ret;
}
