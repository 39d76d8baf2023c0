// Page bridge of the browser capture. The app evaluates it in the isolated world it creates for the
// top frame (and adds it to every document, where the binding is absent and it does nothing). It reports
// the user's actions as JSON through the valteVikCaptureEvent binding, carrying the token the app set
// with valteVikCaptureEnable. Typed text is never sent: an edit carries only the field's label.
(() => {
  if (typeof globalThis.valteVikCaptureEvent !== 'function') return false;
  if (typeof globalThis.valteVikCaptureEnable === 'function') return true;
  const doc = Array.from(crypto.getRandomValues(new Uint8Array(16)), b => b.toString(16).padStart(2, '0')).join('');
  const ids = new WeakMap();
  let token = null, version = 1, count = 0, sentKey = null, settle = 0, scroll = 0, editing = null, invalid = null;
  const key = () => doc + ':' + version;
  const viewport = () => ({ width: Math.round(innerWidth), height: Math.round(innerHeight) });
  const id = el => { if (!ids.has(el)) ids.set(el, doc + ':' + ++count); return ids.get(el); };
  const send = (kind, extra) => {
    if (token === null) return;
    try { valteVikCaptureEvent(JSON.stringify(Object.assign({ token, kind, snapshotKey: key(), viewport: viewport() }, extra))); }
    catch (_) { }
  };
  const typing = el => el.tagName === 'TEXTAREA' || el.isContentEditable ||
    el.tagName === 'INPUT' && /^(text|email|password|search|tel|url|number)$/.test(el.type);
  const submits = el => !!el.form && (el.tagName === 'BUTTON' && el.type === 'submit' ||
    el.tagName === 'INPUT' && /^(submit|image)$/.test(el.type));
  const text = value => (value || '').replace(/\s+/g, ' ').trim().slice(0, 80);
  const label = el => {
    const by = (el.getAttribute('aria-labelledby') || '').split(/\s+/)
      .map(name => name && document.getElementById(name)).filter(Boolean).map(named => named.textContent).join(' ');
    const field = typing(el) || el.tagName === 'SELECT' || el.tagName === 'FORM';
    return text(el.getAttribute('aria-label') || by || el.labels && el.labels[0] && el.labels[0].textContent ||
      el.getAttribute('title') || el.getAttribute('placeholder') || el.getAttribute('alt') ||
      (field ? el.getAttribute('name') : el.tagName === 'INPUT' ? el.value : el.innerText));
  };
  const action = (kind, el, form) => send(kind, { label: label(el), control: id(el), form: form ? id(form) : undefined });
  const changed = () => {
    version++;
    clearTimeout(settle);
    settle = setTimeout(() => { if (key() !== sentKey) { sentKey = key(); send('topologyChanged', {}); } }, 400);
  };
  new MutationObserver(changed).observe(document, { subtree: true, childList: true, attributes: true, characterData: true });
  addEventListener('resize', changed);
  addEventListener('scroll', event => {
    if (!event.isTrusted) return;
    changed();
    clearTimeout(scroll);
    scroll = setTimeout(() => send('scroll', {}), 300);
  }, true);
  addEventListener('click', event => {
    const target = event.target;
    if (!event.isTrusted || !target || !target.closest) return;
    const el = target.closest('a[href],button,input,select,textarea,label,summary,[onclick],' +
      '[role=button],[role=link],[role=tab],[role=menuitem],[role=checkbox],[role=radio],[role=option],[role=switch]') || target;
    // Fields report their edit, submit buttons the form's submit, and a label the click on its control.
    if (typing(el) || submits(el) || el.tagName === 'SELECT' || el.tagName === 'LABEL' && el.control) return;
    action('click', el);
  }, true);
  addEventListener('change', event => {
    const el = event.target;
    if (!event.isTrusted || !el || !el.tagName) return;
    if (typing(el)) action(el.form ? 'edit' : 'textEdit', el, el.form);
    else if (el.tagName === 'SELECT') action('commit', el, el.form);
  }, true);
  addEventListener('input', event => { if (event.isTrusted && event.target.isContentEditable) editing = event.target; }, true);
  addEventListener('focusout', event => {
    if (editing && event.target === editing) { editing = null; action('textEdit', event.target); }
  }, true);
  addEventListener('invalid', event => {
    const form = event.target.form;
    if (!event.isTrusted || !form || form === invalid) return;
    invalid = form;
    setTimeout(() => { invalid = null; });
    send('invalidSubmit', { label: label(form), control: id(event.target), form: id(form) });
  }, true);
  addEventListener('submit', event => {
    if (event.isTrusted) send('submit', { label: label(event.submitter || event.target), form: id(event.target) });
  }, true);
  addEventListener('pageshow', event => { if (event.persisted) send('reconnect', {}); });
  globalThis.valteVikCaptureEnable = value => { token = typeof value === 'string' ? value : null; return true; };
  globalThis.valteVikCaptureSnapshotState = value =>
    token !== null && value === token ? Object.assign({ key: key() }, viewport()) : null;
  return true;
})();
