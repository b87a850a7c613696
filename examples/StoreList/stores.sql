INSERT INTO Store VALUES (1, 'Downtown'), (2, 'Harbour'), (3, 'Airport')
