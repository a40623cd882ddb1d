/*
 * The page script the plug-in installs in the game's web UI (embedded as InfoPack.page.js). It defines
 * window.__slinfopack, whose setters keep what the plug-in sends (features, facts, counts, instances,
 * wanted items, stat rates, held keys, where-kept rows), and posts slmod|infopack|ready once installed.
 * It adds one part of its own to the game's #tooltip for the hovered slot, recipe or stat bar, marks
 * slots (spoil corners, scrap chips, relief stars), planning cards and the brew panel, and moves a
 * tooltip that runs past an edge back inside the window. It asks the game, through
 * window.vuplex.postMessage, which item an instance is and where an item is kept. Run again in the same
 * page, it takes the old copy down first.
 */
(function () {
  'use strict';
  var P = 'slmod|infopack|';
  var old = window.__slinfopack;
  if (old && old.stop) old.stop();

  var F = null, D = null, C = null, W = null, S = null, K = { detail: false, where: false };
  var inst = {}, asked = {}, kept = {}, hover = null, timer = 0, tipBox = null;
  var HOVER = '[data-inst],[data-cfg],[data-recipe],[data-stat]';
  var TITLE = { effects: 'Effects', fresh: 'Fresh', home: 'Home', usedin: 'UsedIn', grow: 'Grow', value: 'Value',
    madefrom: 'MadeFrom', breaks: 'Breaks', fuel: 'Fuel', foundin: 'FoundIn', about: 'About' };
  var LISTS = { home: 1, usedin: 1, madefrom: 1, breaks: 1, foundin: 1 };
  var FIRST = 3; // rows a long list shows while the detail key is up
  var STATS = ['statSatiety', 'statMood', 'statEnergy', 'statHealth', 'statLife'];

  function post(text) {
    var v = window.vuplex;
    if (v && v.postMessage) v.postMessage(P + text);
  }
  function each(sel, fn, root) { Array.prototype.forEach.call((root || document).querySelectorAll(sel), fn); }
  function esc(s) { return String(s).replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); }
  function u(key) { return (D && D.ui && D.ui[key]) || ''; }
  // A phrase from facts.ui with {0}, {1}… filled by placeholder number.
  function t(key) {
    var args = arguments;
    return u(key).replace(/\{(\d+)\}/g, function (m, i) { var v = args[+i + 1]; return v == null ? '' : String(v); });
  }
  function num(x, places) { var p = Math.pow(10, places || 1); return String(Math.round(x * p) / p); }
  // Seconds as days from one day up, else hours from one hour up, else minutes.
  function time(s) {
    if (s >= 86400) return t('dayShort', num(s / 86400));
    if (s >= 3600) return t('hourShort', num(s / 3600));
    return t('minuteShort', Math.round(s / 60));
  }
  function name(id) { var it = D.items && D.items[id]; return it && it[0] ? it[0] : '#' + id; }
  function needs(list) { return (list || []).map(function (n) { return name(n[0]) + ' ×' + n[1]; }).join(', '); }
  function has(list, id) { return !!list && list.indexOf(+id) >= 0; }
  function entry(cfg) { return (D && D.wiki && D.wiki[cfg]) || {}; }
  function winOf(el) { var w = el.closest('[data-window]'); return w ? w.getAttribute('data-window') : ''; }

  // The config id a slot stands for: its own, its recipe's dish, or its instance's once the game answered.
  function cfgOf(el) {
    var d = el.dataset;
    if (d.recipe != null) return (F && F.codex && D && D.dish && D.dish[d.recipe]) || 0;
    if (d.cfg != null) return +d.cfg || 0;
    if (d.inst == null) return 0;
    if (!(d.inst in inst) && !asked[d.inst]) {
      asked[d.inst] = 1;
      post('inst|' + d.inst);
    }
    return inst[d.inst] || 0;
  }
  function askWhere() {
    var cfg = F && F.counts && hover && hover.dataset.stat == null ? cfgOf(hover) : 0;
    if (cfg > 0) post('where|' + cfg);
  }

  // One section's rows for an item.
  function rows(key, cfg, e, el) {
    var out = [], r;
    switch (key) {
      case 'effects':
        (e.fx || []).forEach(function (v, i) { if (v && STATS[i]) out.push(u(STATS[i]) + ' ' + (v > 0 ? '+' : '') + v); });
        break;
      case 'fresh':
        r = el.getAttribute('data-fresh');
        if (r != null && r !== '') out.push(+r <= 0 ? u('spoiled') : t('freshLeft', time(+r * 3600)));
        if (e.life) out.push(t('freshBase', time(e.life * 86400)));
        if (e.rot) out.push(t('freshRots', name(e.rot)));
        break;
      case 'notes':
        if (F.brew && D.brew && (r = D.brew[cfg])) out.push(t('brew', r[0], r[1]));
        if (F.scrap && has(D.scrap, cfg)) out.push(u('scrap'));
        if (F.wanted && W && has(W.wish, cfg)) out.push(u('wantWish'));
        if (F.wanted && W && W.aid && W.aid[cfg] > 0) out.push(t('wantAid', W.aid[cfg]));
        if (F.untried && W && has(W.untried, cfg)) out.push(u('untried'));
        if (D.robot && D.robot[cfg] != null) out.push(t('useRobot', D.robot[cfg]));
        if (D.bait && D.bait[cfg]) out.push(t('useBait', D.bait[cfg]));
        break;
      case 'home':
        if (!C) break;
        out.push(t('homeCount', C[cfg] || 0));
        if (K.where && (r = kept[cfg])) {
          if (!r.length) out.push(u('whereNone'));
          r.forEach(function (w) { out.push(t('where', w[0], w[1])); });
        }
        break;
      case 'usedin':
        (e.use || []).forEach(function (x) {
          if (x.k === 'bench') out.push(u('useBench') + ' → ' + name(x.out) + ' (' + needs(x.need) + ')');
          else if (x.k === 'cook') out.push((x.t ? t('useCookTime', time(x.t)) : u('useCook')) + ' → ' + name(x.out));
          else if (x.k === 'brew') {
            if (x.q != null) out.push(t('useBrew', x.q) + (x.out ? ' → ' + name(x.out) : ''));
            if (!x.s) out.push(t('useBrewMood', x.m));
            else out.push(x.n ? t('useBrewMix', x.s, x.m, x.n) : t('useBrewMix', x.s, x.m).replace(/[;；][^;；]*$/, ''));
          }
        });
        break;
      case 'madefrom':
        (e.make || []).forEach(function (x) {
          if (x.k === 'bench') {
            var can = F.counts && C && x.need.length ? Math.min.apply(null, x.need.map(function (n) {
              return Math.floor((C[n[0]] || 0) / n[1]);
            })) : 0;
            out.push(t('makeBench', needs(x.need)) + (can >= 1 ? ' (' + t('makeNow', can) + ')' : ''));
          } else if (x.k === 'cook') {
            out.push(t('makeCook', [needs(x.need), x.t ? time(x.t) : ''].filter(Boolean).join(', ')));
          } else if (x.k === 'plant') out.push(t('makePlant', name(x.from)));
          else if (x.k === 'shred') out.push(t('makeShred', name(x.from)) + ' → ×' + x.n);
        });
        break;
      case 'breaks':
        (e.shred || []).forEach(function (y) { out.push(name(y[0]) + ' ×' + y[1]); });
        if (e.cut) out.push(name(e.cut));
        if (e.rot) out.push(t('freshRots', name(e.rot)));
        break;
      case 'grow':
        if (!(r = e.grow)) break;
        out.push(t('growTime', time(r.t)), t('growHarvest', time(r.h)),
          t('growLight', u(r.light <= 1 ? 'lightLow' : r.light === 2 ? 'lightMid' : 'lightHigh')));
        if (r.cold > 0) out.push(u('growCold'));
        if (r.gain && r.gain.length) out.push(t('growYield', r.gain.map(name).join(', ')));
        if (r.seed > 0) out.push(t('growSeed', num(r.seed * 100) + '%'));
        break;
      case 'value':
        if (e.tv) out.push(t('valueTrade', e.tv));
        if (e.wt) {
          out.push(t('valueWeight', e.wt >= 1000 ? t('kg', num(e.wt / 1000, 2)) : t('g', e.wt)));
          if (e.tv) out.push(t('valuePerKg', num(e.tv / (e.wt / 1000))));
          if (e.fx && e.fx[0] > 0) out.push(t('satietyPerKg', num(e.fx[0] / (e.wt / 1000))));
        }
        break;
      case 'fuel':
        if (e.burn) out.push(t('fuelBurn', e.burn));
        r = e.bt || {};
        [['c', 'fuelCook'], ['h', 'fuelHeat'], ['g', 'fuelPower']].forEach(function (f) {
          var s = r[f[0]];
          if (s) out.push(t(f[1], s[0] === s[1] ? time(s[0]) : t('span', time(s[0]), time(s[1]))));
        });
        break;
      case 'foundin':
        (e.found || []).forEach(function (x) { out.push(x.at && x.at.length ? t('where', x.src, x.at.join(', ')) : x.src); });
        break;
      case 'about':
        if (D.desc && D.desc[cfg]) out.push(D.desc[cfg]);
        break;
    }
    return out;
  }

  // The tooltip part for an item slot: [[title, rows]...] and the hints.
  function itemPart(el) {
    var win = winOf(el), modes = F.tip.modes, secs = [], hints = [], held = false;
    if (win === 'cooking' && !F.codex) return null;
    var cfg = cfgOf(el);
    if (!(cfg > 0)) return null;
    var e = entry(cfg);
    F.tip.order.forEach(function (key) {
      var mode = modes[key];
      // The cooking codex adds an ingredient's or dish's stats and description on hover.
      if (win === 'cooking' && (key === 'effects' || key === 'about') && mode !== 'off') mode = 'always';
      if (!mode || mode === 'off' || (key === 'effects' && win === 'shelf' && !F.stats) || (key === 'home' && !F.counts)) return;
      var list = rows(key, cfg, e, el);
      if (!list.length) return;
      if (mode === 'detail' && !K.detail) { held = true; return; }
      if (LISTS[key] && !K.detail && list.length > FIRST + 1) {
        list = list.slice(0, FIRST).concat(t('more', list.length - FIRST));
        held = true;
      }
      secs.push([TITLE[key] ? u('sec' + TITLE[key]) : '', list]);
    });
    if (held && F.tip.detailKey) hints.push(t('hintMore', F.tip.detailKey));
    if (!K.where && F.counts && F.tip.whereKey && modes.home !== 'off') hints.push(t('hintWhere', F.tip.whereKey));
    return [secs, hints];
  }

  function statPart(el) {
    var s = el.dataset.stat, list = [], r = S && S.rates && S.rates[s];
    if (F.rates && r) list.push(t('rate', r[0], time(r[1] * 3600)));
    if (s === '1' && F.forecast && S && S.food != null) list.push(t('forecast', time(S.food * 86400)));
    return [list.length ? [['', list]] : [], []];
  }

  function partHtml() {
    if (!F || !D || !hover || !document.contains(hover)) return '';
    var p = hover.dataset.stat != null ? statPart(hover) : itemPart(hover);
    if (!p) return '';
    return p[0].map(function (s) {
      return '<div class="ip-sec">' + (s[0] ? '<div class="ip-h">' + esc(s[0]) + '</div>' : '') +
        s[1].map(function (r) { return '<div>' + esc(r) + '</div>'; }).join('') + '</div>';
    }).join('') + p[1].map(function (h) { return '<div class="ip-hint">' + esc(h) + '</div>'; }).join('');
  }

  function drawTip() {
    var box = document.getElementById('tooltip');
    if (!box) return;
    if (box !== tipBox) {
      tipBox = box;
      tipObs.disconnect();
      tipObs.observe(box, { attributes: true, attributeFilter: ['style', 'class', 'hidden'] });
    }
    var html = partHtml(), mine = box.querySelector(':scope > .ip-tip');
    if (!html) { if (mine) mine.remove(); return; }
    if (!mine) {
      mine = document.createElement('div');
      mine.className = 'ip-tip';
      box.appendChild(mine);
    }
    if (mine.ipHtml !== html) { mine.innerHTML = html; mine.ipHtml = html; }
  }

  // KeepOnScreen: moves #tooltip back inside the window when it runs past an edge. Moved over the hovered
  // element, the tooltip must not take the mouse from it, so it stops taking pointer events.
  function fit() {
    var box = document.getElementById('tooltip');
    if (!box || !F || !F.onScreen) return;
    var r = box.getBoundingClientRect(), root = document.documentElement, off;
    if (!r.width && !r.height) return;
    if (r.left < 0 || r.right > root.clientWidth) {
      off = r.left - px(box, 'left', box.offsetLeft);
      box.style.pointerEvents = 'none';
      box.style.left = -off + 'px'; // at the left edge it takes the width it would have with room
      box.style.left = Math.max(0, Math.min(r.left, root.clientWidth - box.getBoundingClientRect().width)) - off + 'px';
      r = box.getBoundingClientRect();
    }
    if (r.top < 0 || r.bottom > root.clientHeight) {
      off = r.top - px(box, 'top', box.offsetTop);
      box.style.pointerEvents = 'none';
      box.style.top = Math.max(0, Math.min(r.top, root.clientHeight - r.height)) - off + 'px';
    }
  }
  function px(box, side, fallback) { var v = parseFloat(getComputedStyle(box)[side]); return isNaN(v) ? fallback : v; }

  function isMark(n) { return /(^| )ip-/.test(n.getAttribute('class') || ''); }
  function lift(host) { if (getComputedStyle(host).position === 'static') host.style.position = 'relative'; }
  // Puts the wanted marks ([class, text, style]) in host, touching the page only when they differ.
  function setMarks(host, want) {
    var have = Array.prototype.filter.call(host.children, isMark);
    var sig = function (m) { return m[0] + '|' + m[1]; };
    if (have.map(function (n) { return sig([n.className, n.textContent]); }).join(';') === want.map(sig).join(';')) return;
    have.forEach(function (n) { n.remove(); });
    if (want.length) lift(host);
    want.forEach(function (m) {
      var n = document.createElement('span');
      n.className = m[0];
      n.textContent = m[1];
      if (m[2]) n.style.cssText = m[2];
      host.appendChild(n);
    });
  }

  function drawMarks() {
    var on = !!(F && D);
    each('[data-inst],[data-cfg]', function (el) {
      var win = winOf(el), want = [], f = el.getAttribute('data-fresh');
      if (on && F.badges && f != null && f !== '' && (win === 'backpack' || win === 'storage')) {
        f = +f;
        if (f <= 24) want.push(['ip-spoil ip-red', '']);
        else if (f <= 72) {
          var life = entry(cfgOf(el)).life;
          if (life && f <= life * 12) want.push(['ip-spoil ip-amber', '']);
        }
      }
      if (on && F.scrap && D.scrap && (win === 'backpack' || win === 'pickup') && has(D.scrap, cfgOf(el)))
        want.push(['ip-scrap', u('scrapChip')]);
      if (on && F.wanted && W && W.aid && win === 'backpack' && W.aid[cfgOf(el)] > 0) want.push(['ip-star', '★']);
      setMarks(el, want);
    });
    each('[data-talent]', function (card) {
      var img = card.querySelector('img'), host = img ? img.parentNode : card;
      var badge = on && F.plan && D.plan && D.plan[card.getAttribute('data-talent')];
      if (badge) lift(host);
      setMarks(host, badge ? [['ip-plan', badge, img ? 'top:' + (img.offsetTop + 2) + 'px;left:' + (img.offsetLeft + 2) + 'px' : '']] : []);
    });
    each('[data-window="brew"]', function (panel) {
      var want = [], sat = 0, mood = 0;
      if (on && F.brew) {
        each('[data-cfg][data-count]', function (slot) {
          var n = +slot.getAttribute('data-count') || 0;
          (entry(slot.getAttribute('data-cfg')).use || []).forEach(function (x) {
            if (x.k === 'brew') { sat += (x.s || 0) * n; mood += (x.m || 0) * n; }
          });
        }, panel);
        if (sat > 0) {
          var tiers = (panel.getAttribute('data-tiers') || '').split(',').map(function (x) { return x.split(':'); });
          var at = function (i, j) { var x = tiers[i]; return x && x[j] ? (j ? x[1] : name(x[0])) : ''; };
          want.push(['ip-brewscore', t('brewScore', num(mood / sat, 2), at(0, 0), at(0, 1), at(1, 0), at(1, 1))]);
        }
      }
      setMarks(panel, want);
    });
  }

  function run() {
    clearTimeout(timer);
    timer = 0;
    try {
      drawMarks();
      drawTip();
      fit();
    } catch (err) {
      if (window.console) console.error('infopack page script', err);
    }
  }
  function schedule() { if (!timer) timer = setTimeout(run, 0); }

  function hovered(node) { return node && node.closest ? node.closest(HOVER) : null; }
  function moveTo(h) {
    if (h === hover) return;
    hover = h;
    if (K.where) askWhere();
    schedule();
  }
  function over(e) { moveTo(hovered(e.target)); }
  function out(e) { moveTo(hovered(e.relatedTarget)); }

  var obs = new MutationObserver(schedule);
  var tipObs = new MutationObserver(fit);
  var style = document.createElement('style');
  style.className = 'ip-style';
  style.textContent = '.ip-tip{margin-top:4px;padding-top:4px;border-top:1px solid rgba(128,128,128,.5);font-size:.9em}' +
    '.ip-sec{margin-bottom:3px}.ip-h{font-weight:bold;opacity:.8}.ip-hint{opacity:.6;font-style:italic}' +
    '.ip-spoil,.ip-scrap,.ip-star,.ip-plan{position:absolute;pointer-events:none;z-index:1;line-height:1.2}' +
    '.ip-spoil{top:0;right:0;width:0;height:0;border-style:solid;border-width:0 12px 12px 0;border-color:transparent}' +
    '.ip-red{border-right-color:#e53935}.ip-amber{border-right-color:#ffb300}' +
    '.ip-scrap{left:1px;bottom:1px;font-size:9px;padding:0 3px;border-radius:3px;background:#6d4c41;color:#fff}' +
    '[data-window="pickup"] .ip-scrap{position:static;display:inline-block;margin-left:6px}' +
    '.ip-star{top:0;left:2px;color:#fdd835;font-size:13px;text-shadow:0 0 2px #000}' +
    '.ip-plan{top:2px;left:2px;font-size:10px;padding:0 3px;border-radius:3px;background:rgba(0,0,0,.75);color:#fff}' +
    '.ip-brewscore{display:block;margin-top:4px}';

  function stop() {
    obs.disconnect();
    tipObs.disconnect();
    clearTimeout(timer);
    document.removeEventListener('mouseover', over, true);
    document.removeEventListener('mouseout', out, true);
    each('[class^="ip-"],[class*=" ip-"]', function (n) { n.remove(); });
  }

  window.__slinfopack = {
    setFeatures: function (f) { F = f; run(); },
    setFacts: function (d) { D = d; run(); },
    setCounts: function (c) { C = c; run(); },
    setInstance: function (id, cfg) {
      inst[id = String(id)] = cfg;
      if (K.where && hover && hover.dataset.inst === id) askWhere();
      run();
    },
    setWanted: function (w) { W = w; run(); },
    setStats: function (s) { S = s; run(); },
    setKeys: function (k) {
      var down = k.where && !K.where;
      K = { detail: !!k.detail, where: !!k.where };
      if (down) askWhere();
      run();
    },
    setWhere: function (cfg, list) { kept[cfg] = list; run(); },
    stop: stop
  };

  (document.head || document.documentElement).appendChild(style);
  document.addEventListener('mouseover', over, true);
  document.addEventListener('mouseout', out, true);
  obs.observe(document.documentElement, { childList: true, subtree: true });
  if (window.vuplex) post('ready');
  else window.addEventListener('vuplexready', function () { post('ready'); }, { once: true });
})();
